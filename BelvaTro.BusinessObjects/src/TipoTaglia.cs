/*
 * Plain record of three size-type strings with no behaviour.
 */
using System;

namespace BelvaTro.BusinessObjects
{
	public class TipoTaglia
	{
		public String CodTag { get; set; }
		public String TipTag { get; set; }
		public String DesTip { get; set; }
	}
}
