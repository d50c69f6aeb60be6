/*
 * An EntityBase record holding Code, Name and a short NumCara, with no limit on the range of
 * NumCara.
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Classe caratteristica
    /// </summary>
    public class Caratteristica: EntityBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public short NumCara { get; set; }
    }
}
