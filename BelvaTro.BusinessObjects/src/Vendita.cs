/*
 * Sale document on EntityBase. It holds header data such as Tipo, the DatSco and OraSco dates,
 * NumSco and NumCas, the warehouse, CardRef, discounts, totals and currency, plus its lines in
 * Righe and its payments in Pagamenti. The constructor creates both lists empty, while CardRef and
 * the other reference properties start null. The fiscal printer fields start with set values:
 * ZNumSco and ZNumScoReso are -1, and RtType, MatricolaRt and MatricolaRtScoReso are empty
 * strings.
 */
using System;
using System.Collections.Generic;
using BelvaTro.Common;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
	[Serializable()]
	public class Vendita : EntityBase
	{
		public Vendita()
		{
			// The lists are created here so that a new sale can take lines and payments at once
			// without a null check, although the public setters can still replace them with null.
			this.Righe = new List<RigaVendita>();
			this.Pagamenti = new List<Pagamento>();
		}

		public int ID { get; set; }
		public TipoVendita Tipo { get; set; }
		public int ID_Locale { get; set; }
		public DateTime DatSco { get; set; }
		public DateTime OraSco { get; set; }
		public int NumSco { get; set; }
		public int NumCas { get; set; }
		public string CodMag { get; set; }
		public Card CardRef { get; set; }
		public string Nome { get; set; }
		public string Cognome { get; set; }
		public string CassCode { get; set; }
		public string CassName { get; set; }
		public int SlpCode { get; set; }
		public decimal Abbuono { get; set; }
		public decimal Sconto1 { get; set; }
		public decimal Sconto2 { get; set; }
		public int TotQta { get; set; }
		public decimal TotSco { get; set; }
		public decimal TotPag { get; set; }
		public string CodPag { get; set; }
		public int NumFat { get; set; }
		public int SerFat { get; set; }
		public string SerFatName { get; set; }
		public string DocCur { get; set; }
		public string Note { get; set; }
		public string Stato { get; set; }
		public int TotResi { get; set; }

		public List<RigaVendita> Righe { get; set; }
		public List<Pagamento> Pagamenti { get; set; }
		public decimal ImpScMerce { get; set; }
		public decimal ImpBuoni { get; set; }
		//IMU associato  a scontrino di vendita che nasce da SEFACTURADESDEVENTA --> POS TESTA
		public string UID { get; set; }
		
		public int NUMNCRE { get; set; }
		public string CodVet { get; set; }
		public int StaRic { get; set; }
		public int NumRic { get; set; }
		public string CoFi { get; set; }
		public int ID_ANNULLATO { get; set; }
		public int ID_STORNATO { get; set; }
		public string Address { get; set; }
		public string Address2 { get; set; }

		//campi per gestire in modo diverso POS
		public string PosSTAN { get; set; }
		public string PosTid { get; set; }
		public string PosOpn { get; set; }
		public string PosCardId { get; set; }
		public string PosPAN { get; set; }
		public string PosAcqid { get; set; }
		public string PosSTANV { get; set; }
		public string PosOpnV { get; set; }
		/// <summary>
		/// PosVoidDate is a non-nullable DateTime, so it holds DateTime.MinValue until it is set,
		/// and the same holds for DatScoReso.
		/// </summary>
		public DateTime PosVoidDate { get; set; }

		public int NumCasFatt { get; set; }
		public int NumScoReso { get; set; }
		public DateTime DatScoReso { get; set; }
		public string CoFiLotSc { get; set; }
		//DATI STAMPANTE FISCALE
		public string ECRCOD { get; set; }
		public string ECRDESC { get; set; }
		public string CodFidelity { get; set; }
		/// <summary>
		/// Initialised to String.Empty, unlike most string properties here, which start null.
		/// </summary>
		public String RtType { get; set; } = String.Empty;
		/// <summary>
		/// Starts at -1, so a sale whose ZNumSco was never set can be told apart from one set to 0.
		/// </summary>
		public int ZNumSco { get; set; } = -1;
		public string MatricolaRt { get; set; } = String.Empty;
		public int ZNumScoReso { get; set; } = -1;
		public string MatricolaRtScoReso { get; set; } = String.Empty;
		
		public int ClusterFidelityID { get; set; }
		public short CassaScollegata { get; set; }
		public int OnServer { get; set; }
		public string SignatureCode { get; set; }

	}
}
