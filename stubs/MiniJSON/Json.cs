// Stand-in for MiniJSON's Json: parsing is handed to System.Text.Json. Deserialize gives Dictionary<string, object>,
// List<object>, long (integers), double (other numbers), bool, string or null, and null for text that is not
// JSON (trailing commas are let through, as MiniJSON does). Serialize writes those, any IDictionary or
// IEnumerable, every number type, chars and enums (as strings); other objects as their ToString() string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true };

		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, options)) return Read(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Read(p.Value);
					return d;
				case JsonValueKind.Array:
					List<object> l = new List<object>();
					foreach (JsonElement i in e.EnumerateArray()) l.Add(Read(i));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long n;
					if (e.TryGetInt64(out n)) return n;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			Write(obj, sb);
			return sb.ToString();
		}

		/// <summary>
		/// A decimal is written here with Convert.ToString at its full digits, whereas MiniJSON
		/// first converts a decimal to double, so values finer than double precision come out
		/// differently.
		/// </summary>
		static void Write(object v, StringBuilder sb)
		{
			if (v == null) sb.Append("null");
			else if (v is string || v is char || v is Enum) WriteString(v.ToString(), sb);
			else if (v is bool) sb.Append((bool)v ? "true" : "false");
			else if (v is float) sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
			else if (v is double) sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
			else if (v is IConvertible && v.GetType().IsPrimitive || v is decimal) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			else if (v is IDictionary)
			{
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry kv in (IDictionary)v)
				{
					if (!first) sb.Append(',');
					first = false;
					WriteString(kv.Key.ToString(), sb);
					sb.Append(':');
					Write(kv.Value, sb);
				}
				sb.Append('}');
			}
			else if (v is IEnumerable)
			{
				sb.Append('[');
				bool first = true;
				foreach (object item in (IEnumerable)v)
				{
					if (!first) sb.Append(',');
					first = false;
					Write(item, sb);
				}
				sb.Append(']');
			}
			else WriteString(v.ToString(), sb);
		}

		static void WriteString(string s, StringBuilder sb)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}
