/*
 * A service linked to a sale. It holds identifiers, immission and delivery dates, till number,
 * warehouse, customer names, state, paid flag, parent item code and an extra amount, plus its
 * RigaServizioVendita rows. TIPO_VEN, TIPO_SERV, ID_SEDE and RigheServizio are public fields
 * rather than properties, so reflection or binding that reads only properties does not see them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class ServizioSuVendita
    {
        public string TIPO_VEN;
        public string TIPO_SERV;
        public int ID_LOCALE { get; set; }
        public int ID_SEDE;
        public int ID_VEN { get; set; }
        public int ID_VPARK { get; set; }
        public Guid UID { get; set; }
        public Guid UID_VEN { get; set; }
        public DateTime DataImm { get; set; }
        public DateTime OraImm { get; set; }
        public DateTime DataCons { get; set; }
        public int NumCas { get; set; }
        public string CodMag { get; set; }
        public string Nome { get; set; }
        public string NumCard { get; set; }
        public string Cognome { get; set; }
        public string Note { get; set; }
        public int Stato { get; set; }
        public bool pagato { get; set; }
        public int ID_RIGA_VPARK { get; set; }
        public string ItemCode_Padre { get; set; }
        public decimal Importo_Aggiuntivo { get; set; }
        public List<RigaServizioVendita> RigheServizio;
        public ServizioSuVendita()
        {
            // Only the row list is initialized. Strings stay null, Guids stay Guid.Empty and dates
            // stay DateTime.MinValue.
            this.RigheServizio = new List<RigaServizioVendita>();
        }
    }
}
