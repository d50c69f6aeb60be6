/*
 * Holds a service item with a code, a name and a transport flag, plus a Fornitori list of
 * FornitoreServizio that is never null on a new instance.
 */
using System.Collections.Generic;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class ArticoloServizio: EntityBase
    {

        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public bool IsTransport { get; set; }
        public List<FornitoreServizio> Fornitori
        {
          get { return _fornitori; }
          set { _fornitori = value; }
        }
        /// <summary>
        /// The field is created at construction, but the setter accepts null, so callers can still
        /// clear the list.
        /// </summary>
        private List<FornitoreServizio> _fornitori = new List<FornitoreServizio>();
    }
}
