using System.Collections.Generic;
using BelvaTro.BusinessObjects;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Una vendita (o un conto visione) da contabilizzare da sola: cliente, magazzino, data, righe.
    /// ID_SCONTRINO è l'ID sul server (PELBEVO_VEN_T.ID, per il conto visione il suo ID locale), IDSCO la
    /// vendita che ha chiuso un conto visione, ID_ANNULLATO la vendita annullata.
    /// </summary>
    public class Documento
    {
        public Documento()
        {
            CardCode = "";
            CodMag = "";
            Righe = new List<RigaVenditaExt>();
        }

        public int ID_SCONTRINO { get; set; }

        public int ID_LOCALE { get; set; }

        public string CardCode { get; set; }

        public string CodMag { get; set; }

        public object DataDoc { get; set; }

        public object IDSCO { get; set; }

        public object ID_ANNULLATO { get; set; }

        public List<RigaVenditaExt> Righe { get; set; }
    }
}
