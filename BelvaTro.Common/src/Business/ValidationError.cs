/*
 * Immutable record of one validation failure: a code and a description, optionally the property
 * involved and the offending value. The constructors chain into each other, so every instance
 * starts with an empty-string property name and a null value unless these are passed in. BaseBL
 * collects these in its validation list.
 */
using System;

namespace BelvaTro.Common.Business
{
    public class ValidationError
    {
        public string ErrorCode { get; private set; }
        public string ErrorDescription { get; private set; }
        public string PropertyName { get; private set; }
        public Object ErrorValue { get; private set; }
        public ValidationError(string errorCode, string errorDescription)
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
            PropertyName = "";
            ErrorValue = null;
        }
        public ValidationError(string errorCode, string errorDescription, string propertyName) :
            this(errorCode, errorDescription)
        {
            PropertyName = propertyName;
        }
        public ValidationError(string errorCode, string errorDescription, string propertyName, object errorValue) :
            this(errorCode, errorDescription, propertyName)
        {
            ErrorValue = errorValue;
        }

    }
}
