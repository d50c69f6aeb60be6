/*
 * Defines the data contract returned after writing a document. It carries the integer result, the
 * DocEntry produced, an intercompany name and a list of validation errors, all serialized as data
 * members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BelvaTro.Services.Beans;

namespace BelvaTro.Server.Services.Beans
{
    /// <summary>
    /// Esito della scrittura di un documento: risultato, DocEntry creato, azienda intercompany
    /// coinvolta ed eventuali errori di validazione.
    /// </summary>
    [DataContract]
    public class DocServiceResult
    {
        /// <summary>
        /// Sets InterCompany to an empty string rather than null.
        /// </summary>
        public DocServiceResult(int result, int outDocEntry, List<ServiceValidationError> validationErrors)
            : this(result, outDocEntry, "", validationErrors)
        {
        }

        public DocServiceResult(int result, int outDocEntry, string interCompany, List<ServiceValidationError> validationErrors)
        {
            Result = result;
            OutDocEntry = outDocEntry;
            InterCompany = interCompany;
            // A null list is replaced with an empty one, so a freshly built result can be
            // enumerated without a null check.
            ValidationErrors = validationErrors ?? new List<ServiceValidationError>();
        }

        [DataMember]
        public int Result { get; set; }

        [DataMember]
        public int OutDocEntry { get; set; }

        [DataMember]
        public string InterCompany { get; set; }

        [DataMember]
        public List<ServiceValidationError> ValidationErrors { get; set; }
    }
}
