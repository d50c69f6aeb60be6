/*
 * Extended warehouse settings: the warehouse type, linked warehouse codes, two price lists,
 * several Causale references, rounding, currency, cost centre and account codes. WarehouseExt does
 * not derive from EntityBase, and its string and Causale properties are null until set.
 */
using System;
using System.Xml.Serialization;
using BelvaTro.Common;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
	public class WarehouseExt
	{
		public string WhsCode { get; set; }
		public string WhsName { get; set; }
		/// <summary>
		/// TipoMagazzino starts at 1, so a WarehouseExt whose type was never set holds 0, which
		/// matches no member.
		/// </summary>
		public TipoMagazzino TipoMagazzino { get; set; }
		public string BpAssociato { get; set; }
		public string MagArrivo { get; set; }
		public string MagContoVis { get; set; }
		public string MagContoVendita { get; set; }
		public string MagEsposizione { get; set; }
		public string MagViaggContoVendita { get; set; }
		public string MagSospesi { get; set; }
		public int ListPrezzi { get; set; }
		public Causale CauConsegna { get; set; }
		public Causale CauSospesi { get; set; }
		public Causale CauRientroSospesi { get; set; }
		public Causale CauCVisione { get; set; }
		public Causale CauRientroCVisione { get; set; }
		public int SerieCorrispettivi { get; set; }
		public string VisFotoVendita { get; set; }
		public int CatFotoRef { get; set; }
		public int CatFotoArt { get; set; }
		public String TipoArrotondamento { get; set; }
		/// <summary>
		/// SommaScoTes and FattIngrosso are bools, while IsWms, IsRettificheAutomatiche and
		/// IsRtFiscal are strings, so the two groups of flags are tested differently.
		/// </summary>
		public bool SommaScoTes { get; set; }
		public bool FattIngrosso { get; set; }
		public string MainCurncy { get; set; }
		public string CentroDiCosto { get; set; }
		public int ListPrezzi2 { get; set; }
		public int GroupCode { get; set; }
		public string IsWms { get; set; }
		public string IsRettificheAutomatiche { get; set; }

		public Causale CauRettificheAutomatiche { get; set; }
		public string IsRtFiscal { get; set; }
		/// <summary>
		/// Holds Standard (0) until it is assigned.
		/// </summary>
		public TipoAccontoRimborso TipoAccontoRimborso { get; set; }

		/// <summary>
		/// Codice conto per acconti creati quando la resa avviene con generazione di un buono da spendere
		/// </summary>
		public string CodiceAccontoBuonoDaReso { get; set; }
		
		/// <summary>
		/// Codice conto per gli acconti chei sono destinati alla chiusura di scontrini sospesi
		/// </summary>
		public string CodiceAccontoSospeso { get; set; }
		public string Cluster { get; set; }
		public string CodeNazione { get; set; }
		public string FedTaxID { get; set; }
	}
}
