/*
 * Exception thrown by BLManager.Register when a base type already has a registration; its default
 * message is Italian.
 */
using System;
using BelvaTro.Common.Logging;

namespace BelvaTro.Common.Business
{
    public class RegisteredTypeException : Exception
    {
        public RegisteredTypeException()
            : base("Il tipo indicato è già stato registrato")
        {
        }
        public RegisteredTypeException(string message)
            : base(message)
        {
        }
    }
}
