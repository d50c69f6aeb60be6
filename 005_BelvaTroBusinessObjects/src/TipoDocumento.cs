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
	}
}
