/*
 * Packaging record in which length, width and height each pair a decimal measure with a short unit
 * code, while Weight1 has no unit field.
 */
namespace BelvaTro.BusinessObjects
{
	public class TipoImballaggio
	{
		public int PkgCode { get; set; }
		public string PkgType { get; set; }
		public decimal Length1 { get; set; }
		public short Len1Unit { get; set; }
		public decimal Width1 { get; set; }
		public short Wdth1Unit { get; set; }
		public decimal Height1 { get; set; }
		public short Hght1Unit { get; set; }
		public decimal Weight1 { get; set; }
	}
}
