/*
 * A sale row that adds description, attribute and register fields to RigaVendita and supports
 * cancellable editing through IEditableObject. The constructor, Clone and Copy all reflect over
 * every public instance property, inherited ones included. Clone and Copy also carry the
 * ExtProperties entries across. BeginEdit saves a snapshot of the row into a private backup with
 * Copy, CancelEdit copies that snapshot back onto the row, and EndEdit just closes the edit.
 * CancelEdit has an effect only after a BeginEdit that has not yet been ended or cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
	public class RigaVenditaExt : RigaVendita, IEditableObject
	{
        public string TipDesc { get; set; }
        public string ItemDesc { get; set; }
		public string CodSeriale { get; set; }
		public string Misura { get; set; }
		public string DescIva { get; set; }
		public int DocEntry { get; set; }
		public string Colore { get; set; }
		public string Referenza { get; set; }
		public string Variante { get; set; }
		public string CampAcqu { get; set; }
        public long LstPrzPre { get; set; }
        public string FrgnName { get; set; }
		//campi estesi
		public string Cara01 { get; set; }
		public string Cara02 { get; set; }
		public string Cara03 { get; set; }
		public string Cara04 { get; set; }
		public string Cara05 { get; set; }
		public string Cara06 { get; set; }
		public string Cara07 { get; set; }
		public string Cara08 { get; set; }
		public string Cara09 { get; set; }
		public string Cara10 { get; set; }
		public string Cara11 { get; set; }
		public string Cara12 { get; set; }
		public string Cara13 { get; set; }
		public string Cara14 { get; set; }
		public string Cara15 { get; set; }
		public string Cara16 { get; set; }
		public string Col_Forn { get; set; }
		public decimal ScoEffettivo { get; set; }
		public string Articolo { get; set; }
		public string DropCapo { get; set; }
		public string Flash { get; set; }
		public string Lavaggio { get; set; }
		public string Statura { get; set; }
		public string VarianteArticolo { get; set; }
		public string VarianteCapo { get; set; }
		public string CartellaColore { get; set; }
		public string ClienteModello { get; set; }
		public string Collezione { get; set; }
		public string Cara01Des { get; set; }
		public string Cara02Des { get; set; }
		public string Cara03Des { get; set; }
		public string Cara04Des { get; set; }
		public string Cara05Des { get; set; }
		public string Cara06Des { get; set; }
		public string Cara07Des { get; set; }
		public string Cara08Des { get; set; }
		public string Cara09Des { get; set; }
		public string Cara10Des { get; set; }
		public string Cara11Des { get; set; }
		public string Cara12Des { get; set; }
		public string Cara13Des { get; set; }
		public string Cara14Des { get; set; }
		public string Cara15Des { get; set; }
		public string Cara16Des { get; set; }
		public string Des_Var { get; set; }
		public string Ref_Forn { get; set; }


            
		public bool Check { get; set; }

        public short FirmCode { get; set; }
        public string FirmName { get; set; }
		public string Ricerca { get; set; }
		public string TipoArt { get; set; }
		public string RtType { get; set; }
		public int ZnumSco { get; set; }
		public string MatricolaRt { get; set; }
		public string TipoDocContabilizzazione { get; set; }

		/// <summary>
		/// Snapshot made by BeginEdit. EndEdit does not clear it, so it stays referenced until the
		/// next BeginEdit replaces it.
		/// </summary>
		private RigaVenditaExt backup;
        /// <summary>
        /// True from BeginEdit until EndEdit or CancelEdit. It makes repeated BeginEdit calls keep
        /// the first snapshot.
        /// </summary>
        private bool inTxn = false;

		public RigaVenditaExt()
		{
			// This runs after the base constructor, so string properties declared in RigaVendita
			// are also reset to empty here. Properties of other types keep their defaults.
			var props = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.PropertyType.Equals(typeof(string)));
			foreach (var p in props.ToArray())
			{
				p.SetValue(this, "");
			}			
			
		}

        public override object Clone()
        {
            RigaVenditaExt newrig = new RigaVenditaExt();
            PropertyInfo[] props = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var p in props)
            {
                // Values are assigned as they are, so any reference-typed property ends up shared
                // between the row and its clone.
                p.SetValue(newrig, p.GetValue(this));
            }
            //ExtProperties
            foreach(KeyValuePair<string, Object> kvp in this.ExtProperties)
                newrig.ExtProperties.Add(kvp.Key, kvp.Value);
            return newrig;
        }

		public void Copy(RigaVenditaExt to)
		{
            PropertyInfo[] props = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var p in props)
            {
                // This is the same property copy that Clone does, but onto an existing row, so
                // every public property of the target is overwritten.
                p.SetValue(to, p.GetValue(this));
            }
            //ExtProperties
            foreach (KeyValuePair<string, Object> kvp in this.ExtProperties)
            {
                // Keys already in the target are overwritten and new keys are added. Keys found
                // only in the target are left in place.
                if (to.ExtProperties.ContainsKey(kvp.Key))
                    to.ExtProperties[kvp.Key] = kvp.Value;
                else
                    to.ExtProperties.Add(kvp.Key, kvp.Value);
            }
		}

	    public void BeginEdit()
	    {
		    // Only the first BeginEdit of an edit takes a snapshot, so later calls cannot
		    // overwrite the values held when editing began.
		    if (!inTxn) 
		    {
		        backup = new RigaVenditaExt();
		        this.Copy(backup);
		        inTxn = true;
		    }
		}

	    public void EndEdit()
	    {
		    if (inTxn)
		    {
		        inTxn = false;
		    }
		}

	    public void CancelEdit()
	    {
		    if (inTxn) 
		    {
		        // This restores properties and ExtProperties values from the snapshot.
		        // ExtProperties keys added during the edit remain, because Copy only overwrites or
		        // adds.
		        backup.Copy(this);
		        inTxn = false;
		    }
		}


	}
}
