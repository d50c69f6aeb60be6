namespace BelvaTro.BusinessObjects
{
	/// <summary>
	/// Tipo di documentro di identità per Taxfree
	/// </summary>
	public class TaxFreeDocumentType
	{
		/// <summary>
		/// Codice del tipo di documento di identità
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// Descrizione
		/// </summary>
		public string Value { get; set; }
	}
}
