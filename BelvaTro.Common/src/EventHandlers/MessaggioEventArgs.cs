/*
 * Two event-data types: one carries a read-only message, the other pairs a message with a
 * MessaggioAction and a settable Response.
 */
using System;

namespace BelvaTro.Common.EventHandlers
{	
	public class MessaggioEventArgs : EventArgs
	{
		private string messaggio;
		
		public MessaggioEventArgs(string messaggio)
		{
			this.messaggio = messaggio;
		}
		
		public string Messaggio {
			get { return messaggio; }
		}
	}
	
	public class MessaggioInterattivoEventArgs : EventArgs
	{
		private string messaggio;
		MessaggioAction msgaction;
		MessaggioResponse response;

		public MessaggioInterattivoEventArgs(string messaggio, MessaggioAction msgaction)
		{
			this.messaggio = messaggio;
			this.msgaction = msgaction;
		}

		public string Messaggio {
			get { return messaggio; }
		}
		public MessaggioAction MsgAction {
			get { return msgaction; }
		}
		/// <summary>
		/// The only writable member, so a handler can put its answer here for the code that raised
		/// the event.
		/// </summary>
		public MessaggioResponse Response {
			get { return response; }
			set { response = value; }
		}
	}	
}
