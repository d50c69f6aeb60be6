/*
 * Converts sales (Vendita) between object form and DataSet or DataTable form, and loads stored
 * sales from the database. GetDSFromVendita and GetVenditaFromDS mirror each other through the
 * table names TESTATA, RIGHE, PAGAMENTI and CARD, with DataUtils mapping each row to or from an
 * object. GetVenditaById runs up to three queries in a fixed order: the header first, then lines
 * and payments only when a header was found, each reader row passing through one of the private
 * Popola methods. Line type codes are decoded by GetTipoRiga. GetDataConfronto reads a comparison
 * date from a configuration table, or else computes a week start. Every query goes through the
 * database member inherited from BaseBL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.BusinessObjects;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer
{
    public class VenditeBL : BaseBL
    {

        /// <summary>
        /// Builds a four-table DataSet from a sale: the header and card each become a one-row
        /// table, and every line and every payment becomes its own one-row table merged into a
        /// shared RIGHE or PAGAMENTI table. For a sale with 3 lines and 2 payments, RIGHE ends with
        /// 3 rows and PAGAMENTI with 2. GetVenditaFromDS reads the tables back by these exact
        /// names.
        /// </summary>
        public virtual DataSet GetDSFromVendita(Vendita vendita)
        {
            DataSet ds = new DataSet();
            DataTable testata = DataUtils.GetDataTableFromObject(typeof(Vendita), vendita);
            testata.TableName = "TESTATA";

            DataTable righe = new DataTable();
            righe.TableName = "RIGHE";

            DataTable pagamenti = new DataTable();
            righe.TableName = "PAGAMENTI";

            // CardRef is mapped like the header, so the CARD table always exists, whatever the
            // card holds.
            DataTable card = DataUtils.GetDataTableFromObject(typeof(Card), vendita.CardRef);
            card.TableName = "CARD";

            foreach (var riga in vendita.Righe)
            {
                DataTable tempriga = DataUtils.GetDataTableFromObject(typeof(RigaVendita), riga);
                // Merge into a table with no columns takes its schema from the first merged row,
                // so every later row lines up with the RigaVendita columns.
                righe.Merge(tempriga);
            }
            // The names are assigned after the merge loops, so the returned DataSet holds tables
            // named RIGHE and PAGAMENTI, matching the lookups in GetVenditaFromDS.
            righe.TableName = "RIGHE";

            foreach (var pagamento in vendita.Pagamenti)
            {
                DataTable temppag = DataUtils.GetDataTableFromObject(typeof(Pagamento), pagamento);
                pagamenti.Merge(temppag);
            }
            pagamenti.TableName = "PAGAMENTI";

            ds.Tables.Add(testata);
            ds.Tables.Add(righe);
            ds.Tables.Add(pagamenti);
            ds.Tables.Add(card);

            return ds;
        }

        /// <summary>
        /// Rebuilds a Vendita from a DataSet laid out as GetDSFromVendita produces it. The header
        /// and card tables go straight to the mapper. Lines and payments are turned into objects
        /// one row at a time, so an empty RIGHE or PAGAMENTI table yields an empty list rather than
        /// null.
        /// </summary>
        public virtual Vendita GetVenditaFromDS(DataSet ds)
        {
            Vendita vend = new Vendita();
            RigaVendita riga = new RigaVendita();
            List<RigaVendita> righe = new List<RigaVendita>();
            Card card = new Card();
            Pagamento pagamento = new Pagamento();
            List<Pagamento> pagamenti = new List<Pagamento>();

            // Lookups are by name, so all four tables must be present; a missing one returns null
            // here and the first use of it throws.
            DataTable dtVen = ds.Tables["TESTATA"];
            DataTable dtRig = ds.Tables["RIGHE"];
            DataTable dtPag = ds.Tables["PAGAMENTI"];
            DataTable dtCard = ds.Tables["CARD"];

            vend = (Vendita)DataUtils.GetObjectFormDataTable(typeof(Vendita), dtVen);

            DataRow r;
            DataTable tempTable = new DataTable();
            for (int i = 0; i < dtRig.Rows.Count; i++)
            {
                // Clone copies only the schema, so each pass starts from an empty table with the
                // right columns. ImportRow then adds exactly one row, which lets the table-based
                // mapper build one RigaVendita per row; 4 rows in RIGHE give 4 objects.
                tempTable = dtRig.Clone();
                r = dtRig.Rows[i];
                tempTable.ImportRow(r);
                riga = (RigaVendita)DataUtils.GetObjectFormDataTable(typeof(RigaVendita), tempTable);
                righe.Add(riga);
            }

            for (int i = 0; i < dtPag.Rows.Count; i++)
            {
                // The same one-row-per-table step as for the lines, applied to payments.
                tempTable = dtPag.Clone();
                r = dtPag.Rows[i];
                tempTable.ImportRow(r);
                pagamento = (Pagamento)DataUtils.GetObjectFormDataTable(typeof(Pagamento), tempTable);
                pagamenti.Add(pagamento);
            }

            card = (Card)DataUtils.GetObjectFormDataTable(typeof(Card), dtCard);
            // The lists and the card are attached last, after the header mapping, so the header
            // mapper's values for these members are replaced.
            vend.Righe = righe;
            vend.Pagamenti = pagamenti;
            vend.CardRef = card;

            return vend;
        }

        public virtual DataTable GetDTFromVenditaRiga(RigaVendita venditaR)
        {
            // The helper returns a new table, which replaces this one, so the name has to be set
            // again on the returned table.
            DataTable dt = new DataTable();
            dt.TableName = "RIGHE";
            dt = DataUtils.GetDataTableFromObject(typeof(RigaVendita), venditaR);
            dt.TableName = "RIGHE";
            return dt;
        }

        /// <summary>
        /// Maps a RIGHE-shaped table back to a single RigaVendita through the same helper
        /// GetVenditaFromDS uses for each line.
        /// </summary>
        public virtual RigaVendita GetVenditaRigaFromDT(DataTable venditaR)
        {
            RigaVendita riga = new RigaVendita();
            riga = (RigaVendita)DataUtils.GetObjectFormDataTable(typeof(RigaVendita), venditaR);
            return riga;
        }

        public virtual DateTime GetDataConfronto(DateTime dataCorrente, int annoConfronto)
        {
            // 1900-01-01 serves as the "no date found" marker that the fallback check below
            // compares against.
            var dataconfronto = new DateTime(1900, 1, 1);
            bool isSettimanaCalendario = false;
            // The query runs only when the configuration table exists, so installations without it
            // go straight to the computed date.
            if ((DataUtils.UserTableExists(database, "[@SYS_CONF_ANNO_R]")))
            {
                // The cast on the column and the .Date on the parameter both drop the time part,
                // so any time of day on the same date matches. with(nolock) reads without taking
                // shared locks, and top 1 keeps only the first match.
                var sql = @"Select top 1 U_data_precedente
                                from [@SYS_CONF_ANNO_R] with(nolock) 
                                where cast(U_Data_corrente as date) = @dataCorrente";
                using (DbCommand dc = database.GetSqlStringCommand(sql))
                {
                    database.AddInParameter(dc, "dataCorrente", DbType.DateTime, dataCorrente.Date);
                    using (IDataReader dr = database.ExecuteReader(dc))
                    {
                        if (dr.Read())
                        {
                            isSettimanaCalendario = true;
                            dataconfronto = DataUtils.ReadDateTime(dr["U_data_precedente"]);
                        }
                    }
                }

            }
            // The fallback covers two cases: no configured row, or a configured row whose date
            // still equals the marker.
            if (!isSettimanaCalendario || dataconfronto.CompareTo(new DateTime(1900, 1, 1)) == 0)
            {
                dataconfronto = DateUtils.FirstDateOfWeek(annoConfronto, dataCorrente);
            }
            return dataconfronto;
        }

        /// <summary>
        /// Loads the sale header from PELBEVO_VEN_T, its lines from PELBEVO_VEN_R and its payments from
        /// PELBEVO_VEN_P; returns null when there is no header row, and in that case no lines or
        /// payments are loaded.
        /// </summary>
        public virtual Vendita GetVenditaById(int idVendita)
        {
            Vendita vendita = null;

            //Testata
            string sql = "";

            // The header is read by its ID, and only the first row returned is used.
            sql = " Select * from PELBEVO_VEN_T WHERE ID= " + idVendita + " ";

            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                if (dr.Read())
                {
                    vendita = PopolaVendita(dr);
                }
            }

            // Lines and payments are loaded only for an existing header, so a missing sale costs a
            // single query.
            if (null != vendita)
            {

                sql = "Select * from PELBEVO_VEN_R Where ID_TESTATA = " + idVendita + " ";
                vendita.Righe = new List<RigaVendita>();

                using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
                {
                    while (dr.Read())
                    {
                        RigaVendita riga = new RigaVendita();
                        PopolaRigaVendita(dr, ref riga);
                        vendita.Righe.Add(riga);
                        // The sale takes its SlpCode from its lines, and the last line with a
                        // positive code wins. Lines with codes 0, 5 and 7, in that order, give 7.
                        // If no line has a positive code, the header value is left as it is.
                        if (riga.SlpCode > 0) vendita.SlpCode = riga.SlpCode;
                    }
                }

                // Payments are filtered on their ID column matching the sale id.
                sql = "Select * from PELBEVO_VEN_P Where ID = " + idVendita + " ";
                vendita.Pagamenti = new List<Pagamento>();

                using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
                {
                    while (dr.Read())
                    {
                        Pagamento p = PopolaPagamentoVendita(dr);
                        vendita.Pagamenti.Add(p);
                    }
                }
            }

            return vendita;
        }

        /// <summary>
        /// Maps one PELBEVO_VEN_T row to a Vendita and loads the loyalty card when NUMCARD &gt; 0.
        /// </summary>
        private Vendita PopolaVendita(IDataReader dr)
        {

            // NUMCARD, NUMCAS and NUMFAT are parsed from their text form, and NUMSCO is too, so a
            // NULL in any of them becomes an empty string and the parse throws.
            Vendita vendita = new Vendita();
            vendita.Abbuono = DataUtils.ReadDecimal(dr["ABBUONO"]);
            vendita.ImpScMerce = DataUtils.ReadDecimal(dr["IMPSCMERCE"]);
            vendita.CassCode = DataUtils.ReadString(dr["CASSCODE"], true);
            // Nome and Cognome default to empty and are filled from the card only when a card
            // number is present.
            vendita.Nome = "";
            vendita.Cognome = "";

            if (long.Parse(dr["NUMCARD"].ToString()) > 0)
            {
                // The card manager is pointed at this instance's database, so the card is read
                // from the same source as the sale.
                CardBL cbl = BLManager.GetInstance().GetBusinessManager<CardBL>();
                cbl.SetDatabase(database);
                vendita.CardRef = cbl.GetCard(long.Parse(dr["NUMCARD"].ToString()));
                vendita.Nome = vendita.CardRef.Nome;
                vendita.Cognome = vendita.CardRef.Cognome;
            }

            vendita.CassName = DataUtils.ReadString(dr["CASSNAME"], true);
            vendita.CodMag = DataUtils.ReadString(dr["CODMAG"], true);
            vendita.CodPag = DataUtils.ReadString(dr["CODPAG"], true);
            // DATSCO and ORASCO are cast directly, so a NULL in either throws.
            vendita.DatSco = (DateTime)(dr["DATSCO"]);
            vendita.DocCur = DataUtils.ReadString(dr["DOCCUR"], true);
            vendita.ID = DataUtils.ReadInt(dr["ID"]);
            vendita.ID_Locale = DataUtils.ReadInt(dr["ID_LOCALE"]);
            vendita.Note = DataUtils.ReadString(dr["NOTE"], true);
            vendita.NumCas = int.Parse(dr["NUMCAS"].ToString());
            vendita.NumFat = int.Parse(dr["NUMFAT"].ToString());
            vendita.NumSco = int.Parse(dr["NUMSCO"].ToString());
            vendita.OraSco = (DateTime)(dr["ORASCO"]);
            vendita.Sconto1 = DataUtils.ReadDecimal(dr["SCONTO1"]);
            vendita.Sconto2 = DataUtils.ReadDecimal(dr["SCONTO2"]);
            vendita.SerFat = DataUtils.ReadInt(dr["SERFAT"]);
            vendita.SerFatName = DataUtils.ReadString(dr["SERFATNAME"], true);
            vendita.Stato = DataUtils.ReadString(dr["STATO"], true);
            vendita.TotPag = DataUtils.ReadDecimal(dr["TOTPAG"]);
            vendita.TotQta = DataUtils.ReadInt(dr["TOTQTA"]);
            vendita.TotResi = DataUtils.ReadInt(dr["TOTRESI"]);
            vendita.TotSco = DataUtils.ReadDecimal(dr["TOTSCO"]);
            // UID is read as a Guid and stored in its string form, with an empty string for NULL.
            vendita.UID = dr["UID"] == DBNull.Value ? "" : ((Guid)dr["UID"]).ToString();
            vendita.CodVet = DataUtils.ReadString(dr["CODVET"], true);
            vendita.StaRic = DataUtils.ReadInt(dr["STARIC"]);
            vendita.NumRic = DataUtils.ReadInt(dr["NUMRIC"]);
            vendita.CoFi = DataUtils.ReadString(dr["COFI"], true);
            vendita.NUMNCRE = DataUtils.ReadInt(dr["NUMNCRE"]);
            vendita.ID_STORNATO = DataUtils.ReadInt(dr["ID_STORNATO"]);
            vendita.Address = DataUtils.ReadString(dr["Address"], true);
            vendita.Address2 = DataUtils.ReadString(dr["Address2"], true);
            vendita.PosAcqid = DataUtils.ReadString(dr["CCCircuito"], true);
            vendita.PosCardId = DataUtils.ReadString(dr["TipoCard"], true);
            vendita.PosOpn = DataUtils.ReadString(dr["OPNUM"], true);
            vendita.PosPAN = DataUtils.ReadString(dr["POSPAM"], true);
            vendita.PosSTAN = DataUtils.ReadString(dr["STAN"], true);
            vendita.PosTid = DataUtils.ReadString(dr["POSTID"], true);
            vendita.ImpScMerce = DataUtils.ReadDecimal(dr["IMPSCMERCE"]);
            vendita.ImpBuoni = DataUtils.ReadDecimal(dr["IMPBUONI"]);
            // NUMCASFATT falls back to 0 on NULL before parsing, unlike the other NUM columns
            // above.
            vendita.NumCasFatt = dr["NUMCASFATT"] == DBNull.Value ? 0 : int.Parse(dr["NUMCASFATT"].ToString());
            vendita.ZNumSco = DataUtils.ReadInt32(dr["ZnumSco"]);

            //Scontrino Fiscale
            vendita.RtType = DataUtils.ReadString(dr["RtType"], true);
            vendita.MatricolaRt = DataUtils.ReadString(dr["MatricolaRt"], true);

            // These receipt-return columns are read inside a try that swallows any exception. If
            // one column is absent or unreadable, the remaining fields in this block stay at their
            // defaults and loading carries on.
            try
            {
                vendita.MatricolaRtScoReso = DataUtils.ReadString(dr["MatricolaRtScoReso"], true);
                vendita.ZNumScoReso = DataUtils.ReadInt32(dr["ZNumScoReso"]);
                vendita.NumScoReso = DataUtils.ReadInt32(dr["NumScoReso"]);
                vendita.DatScoReso = DataUtils.ReadDateTime(dr["DatScoReso"]);
            }
            catch (Exception)
            {
            }

            //Fidelity
            try
            {
                // The fidelity and cash-register fields are read the same way: the first failure
                // skips the rest of this block without stopping the load.
                vendita.CodFidelity = DataUtils.ReadString(dr["U_FIDELITY"], true);
                vendita.CoFiLotSc = DataUtils.ReadString(dr["COFILOTSC"], true);
                vendita.ECRCOD = DataUtils.ReadString(dr["ECRCOD"], true);
                vendita.ECRDESC = DataUtils.ReadString(dr["ECRDESC"], true);
                vendita.CassaScollegata = DataUtils.ReadInt16(dr["CASSAOFF"]);
                vendita.SignatureCode = DataUtils.ReadString(dr["SignatureCode"], true);
            }
            catch (Exception)
            {
            }

            return vendita;
        }

        /// <summary>
        /// Fills the RigaVendita passed in from one PELBEVO_VEN_R row. ID, ID_LOCALE, ID_RIGA, DATSCO
        /// and TIPRIGA are cast directly, so a NULL in any of them throws.
        /// </summary>
        private void PopolaRigaVendita(IDataReader dr, ref RigaVendita riga)
        {
            riga.AbbRiga = DataUtils.ReadDecimal(dr["abbriga"]);
            riga.Barcode = DataUtils.ReadString(dr["BARCODE"], true);
            riga.BaseId = DataUtils.ReadInt(dr["BASEID"]);
            riga.BaseType = DataUtils.ReadString(dr["BASETYPE"], true);
            riga.CamDiv = DataUtils.ReadDecimal(dr["CAMDIV"]);
            riga.CodIva = DataUtils.ReadString(dr["CODIVA"], true);
            riga.CodMag = DataUtils.ReadString(dr["CODMAG"], true);
            riga.CodPromo = DataUtils.ReadString(dr["CODPROMO"], true);
            riga.CodSve = DataUtils.ReadString(dr["CODSVE"], true);
            riga.Codtag = DataUtils.ReadString(dr["CODTAG"], true);
            riga.CodTagOpe = DataUtils.ReadString(dr["CODTAGOPE"], true);
            riga.DatSco = (DateTime)(dr["DATSCO"]);
            riga.DocCur = DataUtils.ReadString(dr["DOCCUR"], true);
            riga.ID = (int)(dr["ID"]);
            riga.ID_Locale = (int)(dr["ID_LOCALE"]);
            riga.ID_Riga = (int)(dr["ID_RIGA"]);
            riga.ImpSconto = DataUtils.ReadDecimal(dr["IMPSCONTO"]);
            riga.IndTag = DataUtils.ReadInt(dr["INDTAG"]);
            riga.InmPrice = DataUtils.ReadDecimal(dr["INMPRICE"]);
            riga.ItemCode = DataUtils.ReadString(dr["ITEMCODE"], true);
            riga.ItemName = DataUtils.ReadString(dr["ITEMNAME"], true);
            riga.LstPrz = DataUtils.ReadInt(dr["LSTPRZ"]);
            riga.NetRiga = DataUtils.ReadDecimal(dr["NETRIGA"]);
            riga.NumCas = int.Parse(dr["NUMCAS"].ToString());
            riga.PrcIva = DataUtils.ReadDecimal(dr["PRCIVA"]);
            // Several nullable columns get fixed defaults instead of going through ReadString or
            // ReadInt: "N" for PrezzoNetto and BuonoFidelity, an empty string for text, -1 for the
            // return references and 0 for the ids.
            riga.PrezzoNetto = (dr["PREZZONETTO"] == DBNull.Value) ? "N" : DataUtils.ReadString(dr["PREZZONETTO"], true);
            riga.PrzLst = DataUtils.ReadDecimal(dr["PRZLST"]);
            riga.BaseLinePrice = DataUtils.ReadDecimal(dr["BASELINEPRICE"]);
            riga.BaseLineDsc = DataUtils.ReadDecimal(dr["BASELINEDSC"]);
            riga.Qta = DataUtils.ReadDecimal(dr["QTA"]);
            riga.Sco1Lst = DataUtils.ReadDecimal(dr["SCO1LST"]);
            riga.Sco2Lst = DataUtils.ReadDecimal(dr["SCO2LST"]);
            riga.ScoApp1 = DataUtils.ReadDecimal(dr["SCOAPP1"]);
            riga.ScoApp2 = DataUtils.ReadDecimal(dr["SCOAPP2"]);
            riga.SCodSve = DataUtils.ReadString(dr["SCODSVE"], true);
            riga.ScoRig1 = DataUtils.ReadDecimal(dr["SCORIG1"]);
            riga.ScoRig2 = DataUtils.ReadDecimal(dr["SCORIG2"]);
            riga.ScoRig3 = DataUtils.ReadDecimal(dr["SCORIG3"]);
            riga.ScoRig4 = DataUtils.ReadDecimal(dr["SCORIG4"]);
            riga.ScoTes1 = DataUtils.ReadDecimal(dr["SCOTES1"]);
            riga.ScoTes2 = DataUtils.ReadDecimal(dr["SCOTES2"]);
            riga.Seriale = DataUtils.ReadString(dr["SERIALE"], true);
            riga.SlpCode = DataUtils.ReadInt(dr["SLPCODE"]);
            riga.SlpName = DataUtils.ReadString(dr["SLPNAME"], true);
            riga.Note = DataUtils.ReadString(dr["NOTE"], true);
            riga.Causale = DataUtils.ReadString(dr["CAUSALE"], true);
            riga.BatchNum = DataUtils.ReadString(dr["BATCHNUM"], true);
            // Only the first character of TIPRIGA is decoded. An empty string throws an index
            // error, and an unknown letter throws from GetTipoRiga.
            riga.TipRiga = GetTipoRiga(((string)dr["TIPRIGA"])[0]);
            riga.UnitPrice = DataUtils.ReadDecimal(dr["UNITPRICE"]);
            riga.UnitPriceAftDsc = DataUtils.ReadDecimal(dr["UNITPRICEAFTDSC"]);
            riga.ValRiga = DataUtils.ReadDecimal(dr["VALRIGA"]);
            riga.NetRigaNoScoTes = DataUtils.ReadDecimal(dr["NETRIGANOSCOTES"]);
            riga.ScontoMerce = dr["SCONTOMERCE"] == DBNull.Value ? "" : DataUtils.ReadString(dr["SCONTOMERCE"], true);
            riga.BuonoFidelity = dr["BUONOFIDELITY"] == DBNull.Value ? "N" : DataUtils.ReadString(dr["BUONOFIDELITY"], true);
            riga.Rimborsato = dr["RIMBORSATO"] == DBNull.Value ? "" : DataUtils.ReadString(dr["RIMBORSATO"], true);
            // A NULL in IDINTERCRESO, NUMSCORESO or NUMCASRESO is stored as -1, which sets it
            // apart from a real 0.
            riga.IDIntercReso = dr["IDINTERCRESO"] == DBNull.Value ? -1 : DataUtils.ReadInt(dr["IDINTERCRESO"]);
            riga.NumScoReso = dr["NUMSCORESO"] == DBNull.Value ? -1 : DataUtils.ReadInt(dr["NUMSCORESO"]);
            riga.NumCasReso = dr["NUMCASRESO"] == DBNull.Value ? -1 : DataUtils.ReadInt(dr["NUMCASRESO"]);
            riga.BarcodeFidelity = dr["BARCODEFIDELITY"] == DBNull.Value ? "" : DataUtils.ReadString(dr["BARCODEFIDELITY"], true);
            riga.IdLocaleSospeso = dr["IDSOSPESO"] == DBNull.Value ? 0 : DataUtils.ReadInt(dr["IDSOSPESO"]);
            riga.BarcodePromo = dr["BARCODEPROMO"] == DBNull.Value ? "" : DataUtils.ReadString(dr["BARCODEPROMO"], true);
            // UID_RIMBORSO is read as a Guid and stored as a string, like the header's UID.
            riga.Uid_Rimborso = dr["UID_RIMBORSO"] == DBNull.Value ? "" : ((Guid)dr["UID_RIMBORSO"]).ToString();
            riga.DocEntryOrd = dr["DocEntryOrd"] == DBNull.Value ? 0 : DataUtils.ReadInt(dr["DocEntryOrd"]);
            riga.ObjTypeOrd = dr["ObjTypeOrd"] == DBNull.Value ? "" : DataUtils.ReadString(dr["ObjTypeOrd"], true);
            riga.Reparto = DataUtils.ReadInt(dr["Reparto"]);
            riga.CodBruciatura = dr["CODBRUCIATURA"] == DBNull.Value ? "" : DataUtils.ReadString(dr["CODBRUCIATURA"], true);
            riga.TipoClusterPromo = dr["TIPOCLUSTERPROMO"] == DBNull.Value ? "" : DataUtils.ReadString(dr["TIPOCLUSTERPROMO"], true);
            riga.IdCluster = dr["IDCLUSTER"] == DBNull.Value ? 0 : DataUtils.ReadInt(dr["IDCLUSTER"]);
            riga.IdPremio = dr["IDPREMIO"] == DBNull.Value ? 0 : DataUtils.ReadInt(dr["IDPREMIO"]);
            riga.ArticoloOriginale = dr["ARTICOLO_ORIGINALE"] == DBNull.Value ? "" : DataUtils.ReadString(dr["ARTICOLO_ORIGINALE"], true);
        }

        /// <summary>
        /// Maps one PELBEVO_VEN_P row to a Pagamento, including the POS terminal data.
        /// </summary>
        private Pagamento PopolaPagamentoVendita(IDataReader dr)
        {
            Pagamento p = new Pagamento();
            p.CamDiv = DataUtils.ReadDecimal(dr["CAMDIV"]);
            p.CodDiv = DataUtils.ReadString(dr["CODDIV"], true);
            p.CodPag = DataUtils.ReadString(dr["CODPAG"], true);
            p.ID = DataUtils.ReadInt(dr["ID"]);
            p.ID_Locale = DataUtils.ReadInt(dr["ID_LOCALE"]);
            p.ID_Riga = DataUtils.ReadInt(dr["ID_RIGA"]);
            p.Importo = DataUtils.ReadDecimal(dr["IMPORTO"]);
            p.ImpDiv = DataUtils.ReadDecimal(dr["IMPDIV"]);
            // Unlike the header and line mappers, NUMCAS is read here through ReadInt rather than
            // by parsing its text.
            p.NumCas = DataUtils.ReadInt(dr["NUMCAS"]);
            p.NumSco = DataUtils.ReadInt(dr["NUMSCO"]);

            //POS
            p.PosAcqid = DataUtils.ReadString(dr["CCCircuito"], true);
            p.PosCardId = DataUtils.ReadString(dr["TipoCard"], true);
            p.PosOpn = DataUtils.ReadString(dr["OPNUM"], true);
            p.PosPAN = DataUtils.ReadString(dr["POSPAM"], true);
            p.PosSTAN = DataUtils.ReadString(dr["STAN"], true);
            p.PosTid = DataUtils.ReadString(dr["POSTID"], true);
            p.CodMag = DataUtils.ReadString(dr["CODMAG"], true);

            p.NumTicket = DataUtils.ReadInt32(dr["NUMTICKET"]);

            return p;
        }

        /// <summary>
        /// Maps the single-letter line type stored in TIPRIGA to TipoRiga; 'A' gives ARTICOLO and
        /// 'R' gives RESO. The match is case-sensitive, so 'a' is not accepted.
        /// </summary>
        public static TipoRiga GetTipoRiga(char tipoRiga)
        {
            switch (tipoRiga)
            {
                case 'A': return TipoRiga.ARTICOLO;
                case 'B': return TipoRiga.BUONO;
                case 'R': return TipoRiga.RESO;
                case 'V': return TipoRiga.VENDITA;
                case 'G': return TipoRiga.BUONO_GENERICO;
                case 'O': return TipoRiga.GIFTCARD;
                case 'P': return TipoRiga.PLASTICA_FEDELTA;
                case 'Q': return TipoRiga.BATCH_STORNO;
                case 'T': return TipoRiga.BATCH_PROMOZIONALE;
                case 'C': return TipoRiga.ABBUONO;
                case 'X': return TipoRiga.OMAGGIO;
                case 'K': return TipoRiga.CLUSTERPREMIO;
                // Any letter without a case throws, which stops the whole sale load in
                // GetVenditaById, not just the one line.
                default: throw new Exception(string.Format("Tipo riga '{0}' inesistente", tipoRiga));
            }
        }
    }

}
