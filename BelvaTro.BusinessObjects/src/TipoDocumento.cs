using System;

namespace BelvaTro.BusinessObjects
{
	/// <summary>
	/// Document type as a plain code/name pair. Unlike most entities, it has no EntityBase.
	/// </summary>
	public class TipoDocumento
	{
		public String Codice { get; set; }
		public String Nome { get; set; }

		// Tipi documento delle stampe etichette che non sono documenti SAP
		public const int PELBEVO_LISTINI = 1001;
		public const int PELBEVO_LISTINI_BLU = 1002;
		public const int PELBEVO_PREL_MAG = 1003;
		public const int PELBEVO_PREL_MAG_BLU = 1004;
		public const int PELBEVO_RIPARAZIONI = 1005;
		public const int PELBEVO_STAMPA_ART_EBAY = 1006;
	}
}
