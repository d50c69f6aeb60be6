/*
 * Code and name pair on EntityBase with no logic.
 */
using BelvaTro.Common;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
	public class Vettore : EntityBase
	{
		public string Code { get; set; }
		public string Name { get; set; }
	}
}
