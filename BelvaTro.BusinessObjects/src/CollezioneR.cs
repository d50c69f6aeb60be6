/*
 * A single row with a brand, an article group, old and new quantity and average figures, purchase
 * and sales quantities and values, and sixteen CARA slots. The constructor sets every CARA slot
 * and CampAcqRif to "" and Fatto to "N".
 */
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    public class CollezioneR:EntityBase
    {
        /// <summary>
        /// Starting the CARA01 to CARA16 slots as empty strings lets callers compare or concatenate
        /// them without null checks.
        /// </summary>
        public CollezioneR()
        {
            CampAcqRif = "";      
            // Fatto starts as "N", so a new row is not yet marked as done.
            Fatto = "N";
            CARA01 = "";
            CARA02 = "";
            CARA03 = "";
            CARA04 = "";
            CARA05 = "";
            CARA06 = "";
            CARA07 = "";
            CARA08 = "";
            CARA09 = "";
            CARA10 = "";
            CARA11 = "";
            CARA12 = "";
            CARA13 = "";
            CARA14 = "";
            CARA15 = "";
            CARA16 = "";
        }

        public int ID { get; set; }
        public string CampAcqRif { get; set; }
        public short Brand { get; set; }
        public short GruppoArt { get; set; }
        /// <summary>
        /// The quantity, average and value fields are independent decimals that nothing here
        /// derives: QtaRefOld 10 does not change AvgColRefOld.
        /// </summary>
        public decimal QtaRefOld { get; set; }
        public decimal AvgColRefOld { get; set; }
        public decimal QtaAcq { get; set; }
        public decimal QtaVen { get; set; }
        public decimal AvgVenPerVariante { get; set; }
        public decimal QtaRefNew { get; set; }
        public decimal AvgColRefNew { get; set; }
        public string Fatto { get; set; }
        public string CARA01 { get; set; }
        public string CARA02 { get; set; }
        public string CARA03 { get; set; }
        public string CARA04 { get; set; }
        public string CARA05 { get; set; }
        public string CARA06 { get; set; }
        public string CARA07 { get; set; }
        public string CARA08 { get; set; }
        public string CARA09 { get; set; }
        public string CARA10 { get; set; }
        public string CARA11 { get; set; }
        public string CARA12 { get; set; }
        public string CARA13 { get; set; }
        public string CARA14 { get; set; }
        public string CARA15 { get; set; }
        public string CARA16 { get; set; }
        /// <summary>
        /// ValVen and ValAcq are separate from QtaVen and QtaAcq, and nothing multiplies a quantity
        /// into a value.
        /// </summary>
        public decimal ValVen { get; set; }
        public decimal ValAcq { get; set; }
    }
}
