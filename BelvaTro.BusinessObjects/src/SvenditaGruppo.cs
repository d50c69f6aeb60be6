/*
 * Holds one dated record on EntityBase: the period from DataIni to DataFin, the decimals Sco1,
 * ScoVal and PrzNetto, and the lists of warehouses, articles and card types together with a
 * Filtro. No constructor initialises the lists, so WhsCodes, ArtiColiSve and TipoCard stay null
 * until they are assigned.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common;
using BelvaTro.Common.Business;


namespace BelvaTro.BusinessObjects
{
	public class SvenditaGruppo : EntityBase
	{
		public int ID { get; set; }
		public string Codice { get; set; }
		public string SottoCod { get; set; }
		public int Ordine { get; set; }
		public string Descr { get; set; }
		public DateTime DataIni { get; set; }
		public DateTime DataFin { get; set; }
		public decimal Sco1 { get; set; }
		public decimal ScoVal { get; set; }
		public decimal PrzNetto { get; set; }
		public List<string> WhsCodes { get; set; }
		public Filtro FiltroArticoli { get; set; }
		public List<string> ArtiColiSve { get; set; }
		public List<string> TipoCard { get; set; }
		public string Attiva { get; set; }
		public string Stato { get; set; }
	}
}
