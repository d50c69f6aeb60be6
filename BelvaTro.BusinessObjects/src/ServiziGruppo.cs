/*
 * Groups a list of ArticoloServizio under an item group code. It starts with code 0, an empty list
 * and ShowServ false.
 */
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public class ServiziGruppo
    {
        public int ItmsGrpCod { get; set; }
        public List<ArticoloServizio> Servizi { get; set; }
        public bool ShowServ { get; set; }
        public ServiziGruppo()
        {
            ItmsGrpCod = 0;
            Servizi = new List<ArticoloServizio>();
            ShowServ = false;
        }
    }
}
