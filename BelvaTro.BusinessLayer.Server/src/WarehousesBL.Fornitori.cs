using System;
using System.Collections.Generic;
using System.Data;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Merce resa ai fornitori e riparazioni: trasferimenti della merce verso il fornitore (magazzino di reso o deposito)
    /// e di rientro, merce inviata ai fornitori e merce di terzi presente nel negozio.
    /// </summary>
    public partial class WarehousesBL
    {
        /// <summary>
        /// Trasferimento della merce da rendere al fornitore (TESTATA/RIGHE come un trasferimento): esce dal magazzino del
        /// negozio (whsCode, wExt) verso il magazzino TESTATA.WhsTo scelto tra quelli di reso o, se non indicato, il
        /// deposito; il business partner è il fornitore (TESTATA.CardCode) o quello del magazzino di arrivo.
        /// </summary>
        public int WriteTrasferimentoResoAFornitore(string whsCode, WarehouseExt wExt, DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType, out Dictionary<string, int> listIndtag)
        {
            DataRow t = testata.Rows[0];
            object v = Valore(t, "WhsTo");
            string magReso;
            string cardCode;
            if (v != null && !v.ToString().Trim().Equals(""))
            {
                magReso = v.ToString();
                WareHouseExtBL extBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                extBL.SetDatabase(database);
                WarehouseExt ext = extBL.GetWarehouseExt(magReso);
                cardCode = ext != null ? ext.BpAssociato : "";
            }
            else
            {
                WarehouseExt deposito = GetMagazzinoDeposito();
                if (deposito == null)
                    throw new Exception("Nessun magazzino di reso indicato e nessun magazzino di deposito configurato");
                magReso = deposito.WhsCode;
                cardCode = deposito.BpAssociato;
            }
            if ((v = Valore(t, "CardCode")) != null && !v.ToString().Trim().Equals(""))
                cardCode = v.ToString();
            if (magReso.Equals(whsCode))
                throw new Exception("Il magazzino di reso " + magReso + " coincide con il magazzino del negozio");

            return WrtiteStockTransfer(wExt, cardCode, magReso, testata, righe, azienda, out outDocEntry, addonType, out listIndtag, "", "", "", -1);
        }

        /// <summary>
        /// Trasferimento della merce rientrata dal fornitore: dal magazzino whsCode dove era stata mandata (TESTATA.WhsTo)
        /// al magazzino del negozio (wExt), intestato al fornitore (TESTATA.CardCode) o al business partner di whsCode.
        /// </summary>
        public int WriteTrasferimentoResoDaFornitore(WarehouseExt wExt, string bpAssociato, string whsCode, DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType, out Dictionary<string, int> listIndtag)
        {
            WareHouseExtBL extBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            extBL.SetDatabase(database);
            WarehouseExt wExtReso = extBL.GetWarehouseExt(whsCode);
            if (wExtReso == null)
                throw new Exception("Nessuna informazione estesa trovata per il magazzino " + whsCode);
            if (wExt == null || whsCode.Equals(wExt.WhsCode))
                throw new Exception("Il magazzino di rientro " + whsCode + " coincide con il magazzino del negozio");

            object v = Valore(testata.Rows[0], "CardCode");
            string cardCode = v != null && !v.ToString().Trim().Equals("") ? v.ToString() : bpAssociato;
            return WrtiteStockTransfer(wExtReso, cardCode, wExt.WhsCode, testata, righe, azienda, out outDocEntry, addonType, out listIndtag, "", "", "", -1);
        }

        // parametri: [0] codice fornitore ("" o assente = tutti), [1] data da (assente = tutte)
        private static void LeggiParametriFornitore(object[] parametri, out string fornitore, out DateTime dataDa)
        {
            fornitore = parametri != null && parametri.Length > 0 && parametri[0] != null ? parametri[0].ToString() : "";
            dataDa = parametri != null && parametri.Length > 1 && parametri[1] is DateTime ? (DateTime)parametri[1] : new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// Merce inviata dal negozio ai fornitori: righe dei trasferimenti in uscita dal magazzino del negozio intestati a
        /// un fornitore (tabella zippata).
        /// </summary>
        public object GetMerceInviataAFornitore(int soaid, object[] parametri)
        {
            string fornitore;
            DateTime dataDa;
            LeggiParametriFornitore(parametri, out fornitore, out dataDa);
            string query = @"SELECT T.DocEntry, T.DocNum, T.DocDate, T.CardCode, T.CardName, T.Filler, T.ToWhsCode, R.LineNum, R.ItemCode,
                                    R.Dscription, R.Quantity, R.U_INDTAG
                             FROM OWTR T INNER JOIN WTR1 R ON R.DocEntry = T.DocEntry INNER JOIN OCRD C ON C.CardCode = T.CardCode
                             WHERE C.CardType = 'S' AND T.Filler = @whsCode AND T.DocDate >= @dataDa AND (@fornitore = '' OR T.CardCode = @fornitore)
                             ORDER BY T.DocDate, T.DocEntry, R.LineNum";
            return LeggiTabellaZip(query, "MERCE_INVIATA_FORNITORE", "whsCode", GetMagazzino(soaid), "dataDa", dataDa, "fornitore", fornitore);
        }

        /// <summary>
        /// Merce di terzi nel negozio: righe dei trasferimenti entrati nel magazzino del negozio intestati a un fornitore
        /// (merce rientrata o in conto riparazione, tabella zippata).
        /// </summary>
        public object GetMerceTerzi(int soaid, object[] parametri)
        {
            string fornitore;
            DateTime dataDa;
            LeggiParametriFornitore(parametri, out fornitore, out dataDa);
            string query = @"SELECT T.DocEntry, T.DocNum, T.DocDate, T.CardCode, T.CardName, T.Filler, T.ToWhsCode, R.LineNum, R.ItemCode,
                                    R.Dscription, R.Quantity, R.U_INDTAG
                             FROM OWTR T INNER JOIN WTR1 R ON R.DocEntry = T.DocEntry INNER JOIN OCRD C ON C.CardCode = T.CardCode
                             WHERE C.CardType = 'S' AND T.ToWhsCode = @whsCode AND T.DocDate >= @dataDa AND (@fornitore = '' OR T.CardCode = @fornitore)
                             ORDER BY T.DocDate, T.DocEntry, R.LineNum";
            return LeggiTabellaZip(query, "MERCE_TERZI", "whsCode", GetMagazzino(soaid), "dataDa", dataDa, "fornitore", fornitore);
        }
    }
}
