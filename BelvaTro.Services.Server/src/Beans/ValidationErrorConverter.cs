using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.Services.Beans
{
    /// <summary>
    /// Converte gli errori di validazione della business logic in errori da inviare al client.
    /// </summary>
    public static class ValidationErrorConverter
    {
        public static List<ServiceValidationError> ConvertToServiceValidationErrorList(List<ValidationError> errors)
        {
            List<ServiceValidationError> result = new List<ServiceValidationError>();
            if (errors != null)
            {
                foreach (ValidationError error in errors)
                {
                    result.Add(new ServiceValidationError(error.ErrorCode, error.ErrorDescription));
                }
            }
            return result;
        }
    }
}
