/*
 * Event data reporting a message, whether an operation completed, and an exception, all fixed by
 * the constructor because the setters are private.
 */
using System;

namespace BelvaTro.Common.EventHandlers
{	
	public class StateEventArgs : EventArgs
	{
		public StateEventArgs(string messaggio, bool completed, Exception ex)
		{
			Messaggio = messaggio;
			Completed = completed;
			Ex = ex;
		}
		
		public bool Completed { get; private set; }

		public Exception Ex { get; private set; }
		
		public string Messaggio { get; private set; }
	}
}
