/*
 * Plain data holder on EntityBase for one size row that pairs CodTag and Misura with CodTagOpe and
 * MisuraOpe, and it has no logic.
 */
using BelvaTro.Common;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
	public class MisuraView : EntityBase
	{
		public string MisuraUni { get; set; }
		public int IndTag { get; set; }
		public string CodTag { get; set; }
		public string Misura { get; set; }
		public string CodTagOpe { get; set; }
		public string MisuraOpe { get; set; }
	}
}
