/*
 * Record on EntityBase with two row discounts, two total discounts, a price list number and a Fido
 * amount. DatIn and DatFin are nullable, so either bound of the period can be absent.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
	public class TipoCard : EntityBase
	{
		public string STATO { get; set; }
		public string Codice { get; set; }
		public string Nome { get; set; }
		public string Note { get; set; }
		public decimal Sco1Riga { get; set; }
		public decimal Sco2Riga { get; set; }
		public decimal ScoTot1 { get; set; }
		public decimal ScoTot2 { get; set; }
		public int Listino { get; set; }
		public decimal Fido { get; set; }
		public DateTime? DatIn { get; set; }
		public DateTime? DatFin { get; set; }
	}
}
