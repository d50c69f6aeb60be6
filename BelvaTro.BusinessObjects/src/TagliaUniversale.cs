/*
 * Header record on EntityBase with IDTag, codes, descriptions and the integer LunTag. Righe holds
 * its RigaTagliaUniversale rows and stays null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
	public class TagliaUniversale : BelvaTro.Common.Business.EntityBase
	{
		public int IDTag { get; set; }
		public String CodTag { get; set; }
		public String CodNaz { get; set; }
		public String TipTag { get; set; }
		public String DesTag { get; set; }
		public int LunTag { get; set; }
		public string TagTrad { get; set; }

		public List<RigaTagliaUniversale> Righe { get; set; }
	}
}
