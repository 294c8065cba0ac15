/*
 * Message holds one message's texts, button labels and the kind of action it triggers;
 * MessagingService uses Service's request handling unchanged.
 */
using UnityEngine;

namespace FLU
{
	public class Message
	{
        public string uid;
		public enum ActionType { URL_EXTERNAL, URL_INTERNAL, APPLICATION };
		public ActionType actionType;
		public string action;
		public string confirmLabel;
		public string cancelLabel;
		public string messageTitle;
		public string messageText;
		public bool forceAction;
		public bool marketing;
		public string marketingIcon;
	}
}

public class MessagingService : FLU.Service
{

}
