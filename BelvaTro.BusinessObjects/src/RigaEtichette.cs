/*
 * Gathers the values used to print one label for an item. These cover codes and names, group,
 * CardCode and address fields, prices, barcode and size data, and campaign dates. They also
 * include sixteen characteristic code/description pairs and ten free Custom slots. The class
 * inherits from BaseBL rather than EntityBase, unlike the other row types. Its public members are
 * auto-properties with no computed values, so each holds only what the caller assigns before
 * printing.
 */
using System;
using BelvaTro.Common.Business;

namespace BelvaTro.BusinessObjects
{
    /// <summary>
    /// Rappresenta una riga per la stampa delle etichette.
    /// </summary>
    public class RigaEtichette : BaseBL
    {
        #region properties

        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public string ItemsGroup { get; set; }
        public string ItmsGrpCod { get; set; }
        public string CardCode { get; set; }
        public string CardName { get; set; }
        public string CardAddress { get; set; }
        public string Brand { get; set; }
        public DateTime DocDate { get; set; }
        /// <summary>
        /// Several member names are lower case, such as barcode, quantity, price and misura. Any
        /// binding by name must match that exact casing.
        /// </summary>
        public string barcode { get; set; }
        public int IndTag { get; set; }
        public int IdTag { get; set; }
        /// <summary>
        /// qtabcode is an int while quantity is a decimal. They are separate values, and nothing
        /// here keeps them in step.
        /// </summary>
        public int qtabcode { get; set; }
        public decimal quantity { get; set; }
        /// <summary>
        /// price, price2 and sveprice are independent decimals with svesco beside them. This class
        /// computes no discounted price from them.
        /// </summary>
        public decimal price { get; set; }
        public decimal price2 { get; set; }
        public decimal sveprice { get; set; }
        public decimal svesco { get; set; }
        public string svescodesc { get; set; }
        public string svesottcodesc { get; set; }
        public string misura { get; set; }
        public string misuraope { get; set; }
        public string unit_msr { get; set; }
        string _itemcode = "";
        string _itemname = "";
        string _itemsgroup = "";
        string _barcode = "";

        /// <summary>
        /// Each size code misura, misura2 and misura3 has its own description field. The class does
        /// not look descriptions up from the codes.
        /// </summary>
        public string descmisura { get; set; }
        public string misura2 { get; set; }
        public string descmisura2 { get; set; }
        public string misura3 { get; set; }
        public string descmisura3 { get; set; }
        public string CodNum { get; set; }
        public string DescNum { get; set; }
        public string CodRef { get; set; }
        public string Ref_Forn { get; set; }
        public string colore { get; set; }
        public string col_forn { get; set; }
        public string variante { get; set; }
        public string campacqu { get; set; }
        public string Descrizione { get; set; }
        public string reparto { get; set; }
        public string ricerca { get; set; }
        /// <summary>
        /// caratt_NN and cara_NN_desc form sixteen code/description pairs, numbered 01 to 16. The
        /// code and the description in each pair are set independently of each other.
        /// </summary>
        public string caratt_01 { get; set; }
        public string cara_01_desc { get; set; }
        public string caratt_02 { get; set; }
        public string cara_02_desc { get; set; }
        public string caratt_03 { get; set; }
        public string cara_03_desc { get; set; }
        public string caratt_04 { get; set; }
        public string cara_04_desc { get; set; }
        public string caratt_05 { get; set; }
        public string cara_05_desc { get; set; }
        public string caratt_06 { get; set; }
        public string cara_06_desc { get; set; }
        public string caratt_07 { get; set; }
        public string cara_07_desc { get; set; }
        public string caratt_08 { get; set; }
        public string cara_08_desc { get; set; }
        public string caratt_09 { get; set; }
        public string cara_09_desc { get; set; }
        public string caratt_10 { get; set; }
        public string cara_10_desc { get; set; }
        public string caratt_11 { get; set; }
        public string cara_11_desc { get; set; }
        public string caratt_12 { get; set; }
        public string cara_12_desc { get; set; }
        public string caratt_13 { get; set; }
        public string cara_13_desc { get; set; }
        public string caratt_14 { get; set; }
        public string cara_14_desc { get; set; }
        public string caratt_15 { get; set; }
        public string cara_15_desc { get; set; }
        public string caratt_16 { get; set; }
        public string cara_16_desc { get; set; }
        public string Campa_Name { get; set; }
        public string Campa_Desc { get; set; }
        public int Campa_Anno { get; set; }
        public string Campa_Periodo { get; set; }
        /// <summary>
        /// Campa_Dal and Campa_Al are non-nullable DateTime values. An unset campaign period reads
        /// as DateTime.MinValue at both ends, and no order between the two dates is checked.
        /// </summary>
        public DateTime Campa_Dal { get; set; }
        public DateTime Campa_Al { get; set; }
        public string Misura_Int { get; set; }
        public string CodTagOpe { get; set; }
        
        /// <summary>
        /// Custom01 to Custom10 are ten string slots with no fixed meaning in this class.
        /// </summary>
        public string Custom01 { get; set; }
        public string Custom02 { get; set; }
        public string Custom03 { get; set; }
        public string Custom04 { get; set; }
        public string Custom05 { get; set; }
        public string Custom06 { get; set; }
        public string Custom07 { get; set; }
        public string Custom08 { get; set; }
        public string Custom09 { get; set; }
        public string Custom10 { get; set; }
        #endregion
    }
}
