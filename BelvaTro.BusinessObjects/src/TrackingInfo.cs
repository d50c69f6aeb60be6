/*
 * Nested data for tracking: an InfoOrdine lists InfoFattura entries in Fatture, and each of those
 * lists its RigaInfoFattura lines in Articoli. All three classes are marked Serializable and hold
 * arrays, which stay null until they are assigned.
 */
using System;

namespace BelvaTro.BusinessObjects
{
	[Serializable()]
	public class InfoOrdine
	{
		public int IDOrdine { get; set; }
		public DateTime DataOrdine { get; set; }
		public InfoFattura[] Fatture { get; set; }
	}

	[Serializable()]
	public class InfoFattura
	{
		public int IDFattura { get; set; }
		public DateTime DataFattura { get; set; }
		public string InfoTracking { get; set; }
		public RigaInfoFattura[] Articoli { get; set; }
	}

	[Serializable()]
	public class RigaInfoFattura
	{
		public DateTime DataConsegna { get; set; }
		public string ItemCode { get; set; }
		public string Referenza { get; set; }
		public string Colore { get; set; }
		public string Variante { get; set; }
		public string CampAcqu { get; set; }
		public string Misura { get; set; }
		public decimal Qta { get; set; }
	}
}
