/*
 * Data holder for an attachment category: a numeric code, a name, a TipoChiave value, a copy
 * source and a format string.
 */
namespace BelvaTro.BusinessObjects
{
    public class AttachmentCategory : BelvaTro.Common.Business.EntityBase
    {

        public int Codice { get; set; }
        public string Categoria { get; set; }
        public TipoChiave TipoChiave { get; set; }
        public string CopiaDa { get; set; }
        public string Formato { get; set; }

    }
}
