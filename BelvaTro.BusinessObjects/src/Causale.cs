/*
 * An EntityBase record with five strings, CausaleCod, CausaleDes, ContoCoGe, CentroDiCosto and
 * ImponiSuDoc, all null until set.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class Causale:EntityBase
    {
        public String CausaleCod { get; set; }
        public String CausaleDes { get; set; }
        public String ContoCoGe { get; set; }
        public String CentroDiCosto { get; set; }
        public String ImponiSuDoc  { get; set; }
    }
}
