/*
 * Builds GET URLs from a host, a path and query parameters, using https or http depending on
 * useSSL.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

namespace FLU
{
	public class RequestFactory
	{
		public string host;
		public bool useSSL;

		public RequestFactory (string host)
		{
			this.host = host;
		}

		public string BuildRequest(string path, Dictionary<string, string> parameters)
		{
			StringBuilder sb = new StringBuilder();
			if (useSSL) {
				sb.Append ("https://");
			} else {
				sb.Append ("http://");
			}
			sb.Append (host);
			sb.Append (path);

			bool first = true;
			foreach (KeyValuePair<string, string> kvp in parameters) {
				string delimiter = "&";
				if (first) {
					delimiter = "?";
					first = false;
				}
				// The first pair gets "?" and the rest "&", escaped and in dictionary order: {x:1,
				// y:2} appends path?x=1&y=2.
				sb.Append (delimiter + WWW.EscapeURL(kvp.Key) + "=" + WWW.EscapeURL(kvp.Value));
			}

			return sb.ToString ();
		}
	}
}
