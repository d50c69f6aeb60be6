/*
 * Header record on EntityBase with codes, creation and update dates and a short UserId. Righe
 * holds its RigaTagliaOperativa rows and starts null, because no constructor sets it.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
	public class TagliaOperativa : BelvaTro.Common.Business.EntityBase
	{
		public String CodTagOpe { get; set; }
		public String DesTagOpe { get; set; }
		public String CodTag { get; set; }
		public String CodNaz { get; set; }
		public DateTime DatCre { get; set; }
		public DateTime DatUpd { get; set; }
		public short UserId { get; set; }

		public List<RigaTagliaOperativa> Righe { get; set; }
	}
}
