/*
 * User record on EntityBase with codes, name, password, department, the decimal maximums
 * ScoRigMax, ScoTotMax, AbbTotMax and AbbPercTotMax, the integer SlpCode and app settings. Flags
 * such as SuperUser, Lock and AbilitatoAPP are strings, while PwdNeverEx is a bool. Autorizzazioni
 * and MagDestinazione start null, because no constructor initialises them.
 */
using System.Collections.Generic;
using BelvaTro.Common;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
	public class Utente : EntityBase
	{
		public string SuperUser { get; set; }
		public string UserCode { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string Department { get; set; }
		public string Lock { get; set; }
		public string Aut4Mag { get; set; }
		public decimal ScoRigMax { get; set; }
		public decimal ScoTotMax { get; set; }
		public decimal AbbTotMax { get; set; }
		public decimal AbbPercTotMax { get; set; }
		public int SlpCode { get; set; }
		public string SlpCodeReq { get; set; }
		public string RFID { get; set; }
		public bool PwdNeverEx { get; set; }
		public string AbilitatoAPP { get; set; }
		public string ListinoFornitoreAPP { get; set; }

		public List<Autorizzazione> Autorizzazioni { get; set; }
		public List<string> MagDestinazione { get; set; }
		public string AbilitatoCarrelloAPP { get; set; }
		public string LabelFornitoreAPP { get; set; }
	}
}
