/*
 * Data holder for a payment method: codes, ordering, fiscal flags, currency and exchange values,
 * discount settings, amounts and a list of ContiModPagamento entries. The constructor gives
 * several members non-default starting values, so a new instance has no null lists and no zero
 * exchange value.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    public class ModPagamento : BelvaTro.Common.Business.EntityBase
    {

        /// <summary>
        /// Conti and ElencoSoaID start as empty lists, and TotFis, FisNaz and TaxFreeCod start as
        /// empty strings, while CodPag, DescPag and the other strings not set here stay null.
        /// Cambio and NumRate start at 1 and Divisa at EUR, so if Cambio is used as a factor or
        /// divisor it leaves amounts unchanged instead of zeroing them or dividing by zero.
        /// </summary>
        public ModPagamento()
        {
            this.Conti = new List<ContiModPagamento>();
            this.Fidelity = "N";
            this.TotFis = string.Empty;
            this.FisNaz = string.Empty;
            NumRate = 1;
            Cambio = 1;
            Divisa = "EUR";
            this.GroupNum = -2;
            this.AttivoPPU = "X";
            CCCircuito = "-1";
            this.TaxFreeCod = string.Empty;
            ElencoSoaID = new List<string>();
        }

        public string CodPag { get; set; }
        public string DescPag { get; set; }
        public string ExtCode { get; set; }
        public string TipPag { get; set; }
        public int Ordine { get; set; }
        public string PayMethCod { get; set; }
        public Int16 GroupNum { get; set; }
        public string Attivo { get; set; }
        public string Standard { get; set; }
        public List<ContiModPagamento> Conti { get; set; }
        public string TotFis { get; set; }
        public string FisNaz { get; set; }
        public string Fidelity { get; set; }
        public int NumRate { get; set; }
        public string Divisa { get; set; }
        public decimal Cambio { get; set; }
        public bool ScontoAttivo { get; set; }
        public decimal Sconto { get; set; }
        public string TaxFreeCod { get; set; }
        public List<string> ElencoSoaID { get; set; }
        public string AttivoPPU { get; set; }
        public string CCCircuito { get; set; }
        public decimal Importo { get; set; }
        public decimal ImportoInDivisa { get; set; }
       
    }
}
