/*
 * Exception for a type missing from the registered types, with a default Italian message.
 */
using System;

namespace BelvaTro.Common.Business
{
    public class NotRegisteredTypeException : Exception
    {
        public NotRegisteredTypeException()
            : base("Il tipo indicato non è tra i tipi registrati")
        {
        }
        public NotRegisteredTypeException(string message)
            : base(message)
        {
        }
    }
}
