using System;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Service or repair job tied to a sale line. It does not derive from EntityBase, so it has no
    /// ExtProperties.
    /// </summary>
    public class RigaServizioVendita
    {

        #region proprietà

        public Int32 ID { get; set; }

        public Int32 ID_Locale { get; set; }

        public int ID_Riga { get; set; }

        /// <summary>
        /// UID_Riga_Ref refers to another row's UID_Riga, and UID_Riga_padre gives the parent row,
        /// which builds a tree of service lines.
        /// </summary>
        public string UID_Riga_Ref { get; set; }

        public Int32 ID_VenRig_Locale { get; set; }

        public Int32 ID_VPark_Locale { get; set; }

        public string Guid { get; set; }

        public string CodMag { get; set; }

        public int NumCas { get; set; }

        public string ItemCode { get; set; }

        public string ItemCode_Ref { get; set; }

        public string ItemName { get; set; }

        /// <summary>
        /// Stato is an int here, where RigaContoVisione uses a string.
        /// </summary>
        public int Stato{ get; set; }

        /// <summary>
        /// None of these dates can be null, so unset ones read as DateTime.MinValue.
        /// </summary>
        public DateTime DatImm { get; set; }

        public DateTime DataCons { get; set; }

        public DateTime DatInv { get; set; }

        public DateTime DatRic { get; set; }

        public DateTime DatFinPre { get; set; }

        public string Annotazione { get; set; }

        public string BPTERZ { get; set; }

        public string BPTNAME { get; set; }

        public int NUMER { get; set; }

        public Int32 LstPrz { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Costo { get; set; }

        public decimal Qta { get; set; }

        public decimal ValRiga { get; set; }

        public decimal NetRiga { get; set; }

        public decimal ImpSconto { get; set; }

        public decimal ScoApp1 { get; set; }

        public decimal ScoApp2 { get; set; }

        public decimal PrcIva { get; set; }

        public string CodIva { get; set; }

        public decimal InmPrice { get; set; }

        /// <summary>
        /// PrezzoNetto is a decimal here, not the flag or string used in the other row classes.
        /// </summary>
        public decimal PrezzoNetto { get; set; }

        //DDT
        /// <summary>
        /// Id del ddt in cui l'articolo viene stampato (in caso di servzio di riparazione, quando l'articolo viene consegnato al cliente)
        /// </summary>
        public int DDTNum { get; set; }

        /// <summary>
        /// barcode del ddt in cui l'articolo viene stampato (in caso di servzio di riparazione, quando l'articolo viene consegnato al cliente)
        /// </summary>
        public string DDTBARCODE { get; set; }

        /// <summary>
        /// Se il servizio è stato pagato.
        /// </summary>
        public bool pagato { get; set; }

        public string UID_Riga { get; set; }

        public string UID_Riga_padre { get; set; }


        #endregion


    }


}
