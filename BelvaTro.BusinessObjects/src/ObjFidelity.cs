/*
 * Two plain records with no logic. ObjFidelity is marked Serializable and holds TipoMov and CauMov
 * codes, Punti and Valore decimals, a long NumCard and further card fields. ContiModPagamento
 * holds four strings and, unlike ObjFidelity, has neither a Serializable attribute nor the
 * EntityBase base.
 */
using System;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class ObjFidelity : Common.Business.EntityBase
    {
        public string TipoMov { get; set; }
        public string CauMov { get; set; }
        public decimal Punti { get; set; }
        public decimal Valore { get; set; }
        public DateTime Data { get; set; }
        public string Note { get; set; }
        public long NumCard { get; set; }
        public int NumCas { get; set; }
        public int IDScontrino { get; set; }
        public string UID { get; set; }

        public string Barcode { get; set; }
        public string Stato { get; set; }
        public DateTime DataUtilizzo { get; set; }
    }


    public class ContiModPagamento
    {
        public string WhsCode { get; set; }

        public string Attivo { get; set; }
        public string Conto { get; set; }
        public string CodPag { get; set; }
    }
}
