/*
 * Stores, updates and reloads marketing activity records in a single database table, converting
 * between a MarketingActivity object and the table's columns. The save and update paths share one
 * mapping: booleans become "Y"/"N", unset dates become NULL, string lists and weekday keys become
 * comma-joined text, and nested objects and lists become BinaryFormatter blobs. LoadActivity
 * reverses the same mapping and keeps the loaded object in the shared oMarketing field. Clear and
 * the weekday list getters and setters work only on that shared object, so a caller loads or
 * clears before using them. Failures are not thrown from the database and serialization methods;
 * they add a ValidationError and return -1 or null.
 */
namespace BelvaTro.BusinessLayer
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;

	using BelvaTro.BusinessObjects;
	using BelvaTro.Common.Business;

	using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
	using Microsoft.Practices.EnterpriseLibrary.Data;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.IO;

	/// <summary>
	/// Uses the database and ValidationErrors members inherited from BaseBL for every connection
	/// and every reported failure.
	/// </summary>
	public class MarketingBL : BaseBL
	{
		/// <summary>
		/// Shared working copy of an activity: LoadActivity replaces it, Clear resets its fields,
		/// and the day-list methods read and write its item filter; SaveActivity and UpdateActivity
		/// take their own argument and never touch it.
		/// </summary>
		public MarketingActivity oMarketing = new MarketingActivity();

		/// <summary>
		/// Inserts one new row built from omkt and returns the number of rows written, normally 1,
		/// or -1 if anything in the mapping or the insert throws.
		/// </summary>
		public int SaveActivity(MarketingActivity omkt)
		{
			try
			{
				string strSQL = "";

				// Every column listed here has a parameter of the same name bound below, so adding
				// a column means touching the column list, the values list and the binding code,
				// plus the matching UPDATE and SELECT.
				strSQL = @"INSERT INTO [PELBEVO_MKTG_T]
           ([MKTGCODE]
           ,[MKTGDESC]
           ,[ACTIVDATE]
           ,[NOTE]
           ,[VIASMS]
           ,[VIAEMAIL]
           ,[VIAMAILING]
           ,[SMSTEXT]
           ,[EMAILTEXT]
           ,[EMAILHTML]
           ,[MAILINGDOC]
           ,[SVECOD]
           ,[SVESOTTOCOD]
           ,[LASTUPD]
           ,[PeriodFrom]
           ,[PeriodTo]
           ,[PeriodFrom2]
           ,[PeriodTo2]
           ,[PeriodFrom3]
           ,[PeriodTo3]
           ,[PrjCode]
           ,[ExtSource]
           ,[ExtPath]
           ,[NamesList]
           ,[Sesso]
           ,[BirthFrom]
           ,[BirthTo]
           ,[AgeFrom]
           ,[AgeTo]
           ,[StatoCivile]
           ,[Cappello]
           ,[Abito]
           ,[CapoSpalla]
           ,[Cintura]
           ,[IntimoSup]
           ,[IntimoInf]
           ,[Scarpe]
           ,[Guanti]
           ,[DayWeekPrc]
           ,[DayWeekNotprc]
           ,[CARDLOGGED]
           ,[Addresses]
           ,[VendPoints]
           ,[ItemFilter]
           ,[BPTypes]
           ,[Counties])
     VALUES
           (@MKTGCODE
           ,@MKTGDESC
           ,@ACTIVDATE
           ,@NOTE
           ,@VIASMS
           ,@VIAEMAIL
           ,@VIAMAILING
           ,@SMSTEXT
           ,@EMAILTEXT
           ,@EMAILHTML
           ,@MAILINGDOC
           ,@SVECOD
           ,@SVESOTTOCOD
           ,@LASTUPD
           ,@PeriodFrom
           ,@PeriodTo
           ,@PeriodFrom2
           ,@PeriodTo2
           ,@PeriodFrom3
           ,@PeriodTo3
           ,@PrjCode
           ,@ExtSource
           ,@ExtPath
           ,@NamesList
           ,@Sesso
           ,@BirthFrom
           ,@BirthTo
           ,@AgeFrom
           ,@AgeTo
           ,@StatoCivile
           ,@Cappello
           ,@Abito
           ,@CapoSpalla
           ,@Cintura
           ,@IntimoSup
           ,@IntimoInf
           ,@Scarpe
           ,@Guanti
           ,@DayWeekPrc
           ,@DayWeekNotprc
           ,@CARDLOGGED
           ,@Addresses
           ,@VendPoints
           ,@ItemFilter
           ,@BPTypes
           ,@Counties)";

				int iRetValue = 0;

				// Each call opens its own connection and disposes it through the using block, so
				// nothing is held between calls.
				using (DbConnection conn = database.CreateConnection())
				{
					conn.Open();

					using (DbCommand cmd = conn.CreateCommand())
					{

						cmd.CommandText = strSQL;

						database.AddInParameter(cmd, "@MKTGCODE", DbType.String, omkt.MktgCode);
						database.AddInParameter(cmd, "@MKTGDESC", DbType.String, omkt.MktgDescription);
						// Dates not later than the cutoff parsed here, including a default
						// DateTime, are stored as NULL; the same test guards every date parameter
						// below, and LoadActivity's ISNULL turns NULL dates back into a value that
						// fails this test again.
						if(omkt.ActDate>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@ACTIVDATE", DbType.DateTime, omkt.ActDate);
						else
							database.AddInParameter(cmd, "@ACTIVDATE", DbType.DateTime, DBNull.Value);
						database.AddInParameter(cmd, "@NOTE", DbType.String, omkt.Note);
						// Boolean flags are written as "Y" or "N"; LoadActivity treats only an
						// exact "Y" as true.
						database.AddInParameter(cmd, "@VIASMS", DbType.String, omkt.ViaSMS ? "Y" : "N");
						database.AddInParameter(cmd, "@VIAEMAIL", DbType.String, omkt.ViaEMail ? "Y" : "N");
						database.AddInParameter(cmd, "@VIAMAILING", DbType.String, omkt.ViaMailing ? "Y" : "N");
						database.AddInParameter(cmd, "@SMSTEXT", DbType.String, omkt.SMSText);
						database.AddInParameter(cmd, "@EMAILTEXT", DbType.String, omkt.EMailText);
						// The attachment byte arrays are bound as they are, with no conversion.
						database.AddInParameter(cmd, "@EMAILHTML", DbType.Binary, omkt.EMailAttachment);
						database.AddInParameter(cmd, "@MAILINGDOC", DbType.Binary, omkt.MailingAttachment);
						database.AddInParameter(cmd, "@SVECOD", DbType.String, omkt.SveCod);
						database.AddInParameter(cmd, "@SVESOTTOCOD", DbType.String, omkt.SveSubCod);
						// The last-update column always gets the local clock time of this call,
						// not a value carried by the activity object.
						database.AddInParameter(cmd, "@LASTUPD", DbType.DateTime, DateTime.Now);

						if(omkt.PeriodFromDate>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodFrom", DbType.DateTime, omkt.PeriodFromDate);
						else
							database.AddInParameter(cmd, "@PeriodFrom", DbType.DateTime, DBNull.Value);
						if(omkt.PeriodToDate>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodTo", DbType.DateTime, omkt.PeriodToDate);
						else
							database.AddInParameter(cmd, "@PeriodTo", DbType.DateTime, DBNull.Value);

						if(omkt.PeriodFromDate2>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodFrom2", DbType.DateTime, omkt.PeriodFromDate2);
						else
							database.AddInParameter(cmd, "@PeriodFrom2", DbType.DateTime, DBNull.Value);
						if(omkt.PeriodToDate2>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodTo2", DbType.DateTime, omkt.PeriodToDate2);
						else
							database.AddInParameter(cmd, "@PeriodTo2", DbType.DateTime, DBNull.Value);

						if(omkt.PeriodFromDate3>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodFrom3", DbType.DateTime, omkt.PeriodFromDate3);
						else
							database.AddInParameter(cmd, "@PeriodFrom3", DbType.DateTime, DBNull.Value);
						if(omkt.PeriodToDate3>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodTo3", DbType.DateTime, omkt.PeriodToDate3);
						else
							database.AddInParameter(cmd, "@PeriodTo3", DbType.DateTime, DBNull.Value);

						database.AddInParameter(cmd, "@PrjCode", DbType.String, omkt.PrjCod);
						database.AddInParameter(cmd, "@ExtSource", DbType.String, omkt.UsingExtSource ? "Y" : "N");
						database.AddInParameter(cmd, "@ExtPath", DbType.String, omkt.ExtPath);

						// Joins the non-empty names with commas, so ["a", "", "b"] becomes "a,b";
						// empty entries are dropped, which matters because LoadActivity's split
						// yields an empty entry for an empty column.
						string strNameList = "";
						foreach (string s in omkt.NamesList)
						{
							if(s!="")strNameList += s + ",";
						}

						// Removes the trailing comma left by the loop; an all-empty list stays "".
						if(strNameList.Length > 0) strNameList = strNameList.Substring(0, strNameList.Length - 1);
						database.AddInParameter(cmd, "@NamesList", DbType.String, strNameList);
						database.AddInParameter(cmd, "@Sesso", DbType.String, omkt.Sesso);
						if(omkt.BirthFrom>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@BirthFrom", DbType.DateTime, omkt.BirthFrom);
						else
							database.AddInParameter(cmd, "@BirthFrom", DbType.DateTime, DBNull.Value);
						if(omkt.BirthTo>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@BirthTo", DbType.DateTime, omkt.BirthTo);
						else
							database.AddInParameter(cmd, "@BirthTo", DbType.DateTime, DBNull.Value);
						database.AddInParameter(cmd, "@AgeFrom", DbType.Int32, omkt.AgeFrom);
						database.AddInParameter(cmd, "@AgeTo", DbType.Int32, omkt.AgeTo);
						database.AddInParameter(cmd, "@StatoCivile", DbType.String, omkt.StatoCivile);
						database.AddInParameter(cmd, "@Cappello", DbType.String, omkt.Cappello);
						database.AddInParameter(cmd, "@Abito", DbType.String, omkt.Abito);
						database.AddInParameter(cmd, "@CapoSpalla", DbType.String, omkt.CapoSpalla);
						database.AddInParameter(cmd, "@Cintura", DbType.String, omkt.Cintura);
						database.AddInParameter(cmd, "@IntimoSup", DbType.String, omkt.IntimoSup);
						database.AddInParameter(cmd, "@IntimoInf", DbType.String, omkt.IntimoInf);
						database.AddInParameter(cmd, "@Scarpe", DbType.String, omkt.Scarpe);
						database.AddInParameter(cmd, "@Guanti", DbType.String, omkt.Guanti);

						// Only the weekday keys are stored, the day names are not; keys 1 and 3
						// give "1,3", and LoadActivity rebuilds the names from the keys.
						string strDayPrchYes = "";
						foreach (int k in omkt.oItmFilter.WeekDayPurchase.Keys)
						{
							strDayPrchYes += k.ToString() + ",";
						}

						if(strDayPrchYes.Length > 0) strDayPrchYes = strDayPrchYes.Substring(0, strDayPrchYes.Length - 1);
						database.AddInParameter(cmd, "@DayWeekPrc", DbType.String, strDayPrchYes);

						string strDayPrchNo = "";
						foreach (int k in omkt.oItmFilter.WeekDayNotPurchase.Keys)
						{
							strDayPrchNo += k.ToString() + ",";
						}

						if(strDayPrchNo.Length > 0) strDayPrchNo = strDayPrchNo.Substring(0, strDayPrchNo.Length - 1);
						database.AddInParameter(cmd, "@DayWeekNotprc", DbType.String, strDayPrchNo);

						database.AddInParameter(cmd, "CARDLOGGED", DbType.String, omkt.CardLogged ? "Y" : "N");
						// The nested address, sales point, type, county and item filter data are
						// serialized to binary blobs; LoadActivity casts each blob back to the
						// type written here, so the two must stay in step.
						object oListaAddresses = (object)omkt.oAddresses;
						database.AddInParameter(cmd, "@Addresses", DbType.Binary, this.SerializzaOggetti(ref oListaAddresses));
						object oPDV = (object)omkt.oPDV;
						database.AddInParameter(cmd, "@VendPoints", DbType.Binary, this.SerializzaOggetti(ref oPDV));
						// The lists are stored as arrays because LoadActivity casts these blobs to
						// string[] before copying them back into the lists.
						object oBPTypes = (object)omkt.CardTypeList.ToArray();
						database.AddInParameter(cmd, "@BPTypes", DbType.Binary, this.SerializzaOggetti(ref oBPTypes));
						object oProvs = (object)omkt.ProvList.ToArray();
						database.AddInParameter(cmd, "@Counties", DbType.Binary, this.SerializzaOggetti(ref oProvs));
						object oItemFilter = (object)omkt.oItmFilter;
						database.AddInParameter(cmd, "@ItemFilter", DbType.Binary, this.SerializzaOggetti(ref oItemFilter));

						// Returns the number of rows the INSERT affected.
						iRetValue = cmd.ExecuteNonQuery();					}
					conn.Close();

					return iRetValue;
				}
			}
			catch (Exception e)
			{
				// The exception message is recorded under "MKTGSAVE" and -1 separates a failure
				// from any row count.
				ValidationErrors.Add(new ValidationError("MKTGSAVE", e.Message));
				return -1;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Rewrites every column of the row whose MKTGCODE equals omkt.MktgCode and returns the
		/// number of rows changed, 0 when no row has that code, or -1 on any exception.
		/// </summary>
		public int UpdateActivity(MarketingActivity omkt)
		{
			try
			{
				string strSQL = "";

				// MKTGCODE is used only in the WHERE clause, so an update can never change the
				// code of an activity.
				strSQL = @"UPDATE [PELBEVO_MKTG_T] SET 
           
           [MKTGDESC]= @MKTGDESC
           ,[ACTIVDATE]=@ACTIVDATE
           ,[NOTE]=@NOTE
           ,[VIASMS]=@VIASMS
           ,[VIAEMAIL]=@VIAEMAIL
           ,[VIAMAILING]=@VIAMAILING
           ,[SMSTEXT]=@SMSTEXT
           ,[EMAILTEXT]=@EMAILTEXT
           ,[EMAILHTML]=@EMAILHTML
           ,[MAILINGDOC]=@MAILINGDOC
           ,[SVECOD]=@SVECOD
           ,[SVESOTTOCOD]=@SVESOTTOCOD
           ,[LASTUPD]=@LASTUPD
           ,[PeriodFrom]=@PeriodFrom
           ,[PeriodTo]=@PeriodTo
           ,[PeriodFrom2]=@PeriodFrom2
           ,[PeriodTo2]=@PeriodTo2
           ,[PeriodFrom3]=@PeriodFrom3
           ,[PeriodTo3]=@PeriodTo3
           ,[PrjCode]=@PrjCode
           ,[ExtSource]=@ExtSource
           ,[ExtPath]=@ExtPath
           ,[NamesList]=@NamesList
           ,[Sesso]=@Sesso
           ,[BirthFrom]=@BirthFrom
           ,[BirthTo]=@BirthTo
           ,[AgeFrom]=@AgeFrom
           ,[AgeTo]=@AgeTo
           ,[StatoCivile]=@StatoCivile
           ,[Cappello]=@Cappello
           ,[Abito]=@Abito
           ,[CapoSpalla]=@CapoSpalla
           ,[Cintura]=@Cintura
           ,[IntimoSup]=@IntimoSup
           ,[IntimoInf]=@IntimoInf
           ,[Scarpe]=@Scarpe
           ,[Guanti]=@Guanti
           ,[DayWeekPrc]=@DayWeekPrc
           ,[DayWeekNotprc]=@DayWeekNotprc
           ,[CARDLOGGED]=@CARDLOGGED
           ,[Addresses]=@Addresses
           ,[VendPoints]=@VendPoints
           ,[ItemFilter]=@ItemFilter
           ,[BPTypes]=@BPTypes
           ,[Counties]=@Counties
                WHERE [MKTGCODE]=@MKTGCODE ";

				int iRetValue = 0;

				using (DbConnection conn = database.CreateConnection())
				{
					conn.Open();

					using (DbCommand cmd = conn.CreateCommand())
					{

						cmd.CommandText = strSQL;

						// The binding below follows SaveActivity step for step, with the same date
						// cutoff, Y/N flags and comma joining; only the handling of the type and
						// county lists differs.
						database.AddInParameter(cmd, "@MKTGCODE", DbType.String, omkt.MktgCode);
						database.AddInParameter(cmd, "@MKTGDESC", DbType.String, omkt.MktgDescription);
						if(omkt.ActDate>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@ACTIVDATE", DbType.DateTime, omkt.ActDate);
						else
							database.AddInParameter(cmd, "@ACTIVDATE", DbType.DateTime, DBNull.Value);
						database.AddInParameter(cmd, "@NOTE", DbType.String, omkt.Note);
						database.AddInParameter(cmd, "@VIASMS", DbType.String, omkt.ViaSMS ? "Y" : "N");
						database.AddInParameter(cmd, "@VIAEMAIL", DbType.String, omkt.ViaEMail ? "Y" : "N");
						database.AddInParameter(cmd, "@VIAMAILING", DbType.String, omkt.ViaMailing ? "Y" : "N");
						database.AddInParameter(cmd, "@SMSTEXT", DbType.String, omkt.SMSText);
						database.AddInParameter(cmd, "@EMAILTEXT", DbType.String, omkt.EMailText);
						database.AddInParameter(cmd, "@EMAILHTML", DbType.Binary, omkt.EMailAttachment);
						database.AddInParameter(cmd, "@MAILINGDOC", DbType.Binary, omkt.MailingAttachment);
						database.AddInParameter(cmd, "@SVECOD", DbType.String, omkt.SveCod);
						database.AddInParameter(cmd, "@SVESOTTOCOD", DbType.String, omkt.SveSubCod);
						database.AddInParameter(cmd, "@LASTUPD", DbType.DateTime, DateTime.Now);

						if(omkt.PeriodFromDate>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodFrom", DbType.DateTime, omkt.PeriodFromDate);
						else
							database.AddInParameter(cmd, "@PeriodFrom", DbType.DateTime, DBNull.Value);
						if(omkt.PeriodToDate>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodTo", DbType.DateTime, omkt.PeriodToDate);
						else
							database.AddInParameter(cmd, "@PeriodTo", DbType.DateTime, DBNull.Value);

						if(omkt.PeriodFromDate2>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodFrom2", DbType.DateTime, omkt.PeriodFromDate2);
						else
							database.AddInParameter(cmd, "@PeriodFrom2", DbType.DateTime, DBNull.Value);
						if(omkt.PeriodToDate2>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodTo2", DbType.DateTime, omkt.PeriodToDate2);
						else
							database.AddInParameter(cmd, "@PeriodTo2", DbType.DateTime, DBNull.Value);

						if(omkt.PeriodFromDate3>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodFrom3", DbType.DateTime, omkt.PeriodFromDate3);
						else
							database.AddInParameter(cmd, "@PeriodFrom3", DbType.DateTime, DBNull.Value);
						if(omkt.PeriodToDate3>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@PeriodTo3", DbType.DateTime, omkt.PeriodToDate3);
						else
							database.AddInParameter(cmd, "@PeriodTo3", DbType.DateTime, DBNull.Value);

						database.AddInParameter(cmd, "@PrjCode", DbType.String, omkt.PrjCod);
						database.AddInParameter(cmd, "@ExtSource", DbType.String, omkt.UsingExtSource ? "Y" : "N");
						database.AddInParameter(cmd, "@ExtPath", DbType.String, omkt.ExtPath);

						// Same joining as in SaveActivity: empty names are skipped and the
						// trailing comma is trimmed.
						string strNameList = "";

						foreach (string s in omkt.NamesList)
						{
							if(s!="")strNameList += s + ",";
						}

						if(strNameList.Length > 0) strNameList = strNameList.Substring(0, strNameList.Length - 1);
						database.AddInParameter(cmd, "@NamesList", DbType.String, strNameList);
						database.AddInParameter(cmd, "@Sesso", DbType.String, omkt.Sesso);
						if(omkt.BirthFrom>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@BirthFrom", DbType.DateTime, omkt.BirthFrom);
						else
							database.AddInParameter(cmd, "@BirthFrom", DbType.DateTime, DBNull.Value);
						if(omkt.BirthTo>Convert.ToDateTime("01/01/1900"))
							database.AddInParameter(cmd, "@BirthTo", DbType.DateTime, omkt.BirthTo);
						else
							database.AddInParameter(cmd, "@BirthTo", DbType.DateTime, DBNull.Value);
						database.AddInParameter(cmd, "@AgeFrom", DbType.Int32, omkt.AgeFrom);
						database.AddInParameter(cmd, "@AgeTo", DbType.Int32, omkt.AgeTo);
						database.AddInParameter(cmd, "@StatoCivile", DbType.String, omkt.StatoCivile);
						database.AddInParameter(cmd, "@Cappello", DbType.String, omkt.Cappello);
						database.AddInParameter(cmd, "@Abito", DbType.String, omkt.Abito);
						database.AddInParameter(cmd, "@CapoSpalla", DbType.String, omkt.CapoSpalla);
						database.AddInParameter(cmd, "@Cintura", DbType.String, omkt.Cintura);
						database.AddInParameter(cmd, "@IntimoSup", DbType.String, omkt.IntimoSup);
						database.AddInParameter(cmd, "@IntimoInf", DbType.String, omkt.IntimoInf);
						database.AddInParameter(cmd, "@Scarpe", DbType.String, omkt.Scarpe);
						database.AddInParameter(cmd, "@Guanti", DbType.String, omkt.Guanti);

						string strDayPrchYes = "";
						foreach (int k in omkt.oItmFilter.WeekDayPurchase.Keys)
						{
							strDayPrchYes += k.ToString() + ",";
						}

						if(strDayPrchYes.Length > 0) strDayPrchYes = strDayPrchYes.Substring(0, strDayPrchYes.Length - 1);
						database.AddInParameter(cmd, "@DayWeekPrc", DbType.String, strDayPrchYes);

						string strDayPrchNo = "";
						foreach (int k in omkt.oItmFilter.WeekDayNotPurchase.Keys)
						{
							strDayPrchNo += k.ToString() + ",";
						}

						if(strDayPrchNo.Length > 0) strDayPrchNo = strDayPrchNo.Substring(0, strDayPrchNo.Length - 1);
						database.AddInParameter(cmd, "@DayWeekNotprc", DbType.String, strDayPrchNo);

						database.AddInParameter(cmd, "CARDLOGGED", DbType.String, omkt.CardLogged ? "Y" : "N");
						object oListaAddresses = (object)omkt.oAddresses;
						database.AddInParameter(cmd, "@Addresses", DbType.Binary, this.SerializzaOggetti(ref oListaAddresses));
						object oPDV = (object)omkt.oPDV;
						database.AddInParameter(cmd, "@VendPoints", DbType.Binary, this.SerializzaOggetti(ref oPDV));
						object oItemFilter = (object)omkt.oItmFilter;
						database.AddInParameter(cmd, "@ItemFilter", DbType.Binary, this.SerializzaOggetti(ref oItemFilter));
						// Unlike SaveActivity, an empty type list is not serialized; the parameter
						// is added with no value at all.
						if (omkt.CardTypeList.Count > 0)
						{
							object oBPTypes = (object)omkt.CardTypeList.ToArray();
							database.AddInParameter(cmd, "@BPTypes", DbType.Binary, this.SerializzaOggetti(ref oBPTypes));
						}
						else
						{
							database.AddInParameter(cmd, "@BPTypes", DbType.Binary);
						}

						// The county list follows the same rule as the type list: serialized only
						// when it has at least one entry.
						if (omkt.ProvList.Count > 0)
						{
							object oProvs = (object)omkt.ProvList.ToArray();
							database.AddInParameter(cmd, "@Counties", DbType.Binary, this.SerializzaOggetti(ref oProvs));
						}
						else
						{
							database.AddInParameter(cmd, "@Counties", DbType.Binary);
						}

						// ExecuteNonQuery gives 0 here when MKTGCODE matched nothing, which
						// callers see as a success code of zero rather than -1.
						iRetValue = cmd.ExecuteNonQuery();					}
					conn.Close();

					return iRetValue;
				}
			}
			catch (Exception e)
			{
				// Update failures are recorded under the same "MKTGSAVE" code as inserts, so the
				// code alone does not tell which operation failed.
				ValidationErrors.Add(new ValidationError("MKTGSAVE", e.Message));
				return -1;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Fills the passed oMktActivity from the row with the given code, stores it in oMarketing
		/// and returns it; returns null when no row exists or when reading fails.
		/// </summary>
		public MarketingActivity LoadActivity(string mktgcode, MarketingActivity oMktActivity)
		{
			string strSQL = "";
			try
			{
				// ISNULL gives each column a default so the casts below never meet DBNull; a NULL
				// date compared with '' becomes SQL Server's base datetime, which the save cutoff
				// maps back to NULL, while BirthFrom, BirthTo and the blob columns stay nullable
				// and are checked in code.
				strSQL = @"SELECT [MKTGCODE]
                  ,[MKTGDESC]
                  ,ISNULL([ACTIVDATE], '') AS ACTIVDATE
                  ,ISNULL([NOTE], '') As NOTE
                  ,ISNULL([VIASMS], 'N') As VIASMS
                  ,ISNULL([VIAEMAIL], 'N') As VIAEMAIL
                  ,ISNULL([VIAMAILING], 'N') As  VIAMAILING
                  ,ISNULL([SMSTEXT], '') As SMSTEXT
                  ,ISNULL([EMAILTEXT], '') As EMAILTEXT 
                  ,[EMAILHTML]
                  ,[MAILINGDOC]
                  ,ISNULL([SVECOD], '') As SVECOD
                  ,ISNULL([SVESOTTOCOD], '') As SVESOTTOCOD
                  ,ISNULL([PeriodFrom], '') As PeriodFrom
                  ,ISNULL([PeriodTo], '') As PeriodTo
                  ,ISNULL([PeriodFrom2], '') As PeriodFrom2
                  ,ISNULL([PeriodTo2], '') As PeriodTo2
                  ,ISNULL([PeriodFrom3], '') As PeriodFrom3
                  ,ISNULL([PeriodTo3], '') As PeriodTo3
                  ,ISNULL([PrjCode], '') As PrjCode
                  ,ISNULL([ExtSource], 'N') As ExtSource
                  ,ISNULL([ExtPath], '') As ExtPath
                  ,ISNULL([NamesList], '') As NamesList
                  ,ISNULL([Sesso], '') As Sesso
                  ,[BirthFrom]
                  ,[BirthTo]
                  ,ISNULL([AgeFrom], -1) As AgeFrom 
                  ,ISNULL([AgeTo], -1) As AgeTo
                  ,ISNULL([StatoCivile], 'T') As StatoCivile
                  ,ISNULL([Cappello], '') As Cappello
                  ,ISNULL([Abito], '') As Abito
                  ,ISNULL([CapoSpalla], '') As CapoSpalla
                  ,ISNULL([Cintura], '') As Cintura
                  ,ISNULL([IntimoSup], '') As IntimoSup
                  ,ISNULL([IntimoInf], '') As IntimoInf
                  ,ISNULL([Scarpe], '') As Scarpe
                  ,ISNULL([Guanti], '') As Guanti
                  ,ISNULL([DayWeekPrc], '') As DayWeekPrc
                  ,ISNULL([DayWeekNotprc], '') As DayWeekNotprc
                  ,ISNULL([CARDLOGGED], 'N') As CARDLOGGED
                  ,[Addresses]
                  ,[VendPoints]
                  ,[ItemFilter]
                  ,[BPTypes]
                  ,[Counties]
              FROM [PELBEVO_MKTG_T] WHERE MKTGCODE=@mktgcode ";

				using (DbConnection conn = database.CreateConnection())
				{
					conn.Open();

					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = strSQL;
						// The code is bound as a parameter, never concatenated into the SQL text.
						database.AddInParameter(cmd, "@mktgcode", DbType.String, mktgcode);

						using (IDataReader dr = cmd.ExecuteReader())
						{
							// The body returns on the first row, so at most one row is ever read.
							while (dr.Read())
							{
								oMktActivity.MktgCode = mktgcode;
								oMktActivity.MktgDescription = dr["MKTGDESC"].ToString();
								// The direct DateTime cast relies on the ISNULL default in the
								// query; without it a NULL date would throw and the load would
								// fail.
								oMktActivity.ActDate = (DateTime)dr["ACTIVDATE"];
								oMktActivity.Note = dr["NOTE"].ToString();
								oMktActivity.ViaSMS = (dr["VIASMS"].ToString() == "Y") ? true : false;
								oMktActivity.ViaEMail = (dr["VIAEMAIL"].ToString() == "Y") ? true : false;
								oMktActivity.ViaMailing = (dr["VIAMAILING"].ToString() == "Y") ? true : false;
								oMktActivity.SMSText = dr["SMSTEXT"].ToString();
								oMktActivity.EMailText = dr["EMAILTEXT"].ToString();
								// When an attachment column is NULL, the object's existing
								// attachment is left as it was.
								if (dr["EMAILHTML"] != DBNull.Value) oMktActivity.EMailAttachment = (byte[])dr["EMAILHTML"];
								if (dr["MAILINGDOC"] != DBNull.Value) oMktActivity.MailingAttachment = (byte[])dr["MAILINGDOC"];
								oMktActivity.SveCod = dr["SVECOD"].ToString();
								oMktActivity.SveSubCod = dr["SVESOTTOCOD"].ToString();
								oMktActivity.PeriodFromDate = (DateTime)dr["PeriodFrom"];
								oMktActivity.PeriodToDate = (DateTime)dr["PeriodTo"];
								oMktActivity.PeriodFromDate2 = (DateTime)dr["PeriodFrom2"];
								oMktActivity.PeriodToDate2 = (DateTime)dr["PeriodTo2"];
								oMktActivity.PeriodFromDate3 = (DateTime)dr["PeriodFrom3"];
								oMktActivity.PeriodToDate3 = (DateTime)dr["PeriodTo3"];
								oMktActivity.PrjCod = dr["PrjCode"].ToString();
								oMktActivity.UsingExtSource = (dr["ExtSource"].ToString() == "Y") ? true : false;
								oMktActivity.ExtPath = dr["ExtPath"].ToString();
								// Splitting an empty NamesList gives a list with one empty string,
								// which the save paths skip when joining again.
								oMktActivity.NamesList = new List<string>(dr["NamesList"].ToString().Split(','));
								oMktActivity.Sesso = dr["Sesso"].ToString();
								// Birth dates are assigned only when present, so a NULL keeps
								// whatever the passed object already held.
								if (DBNull.Value != dr["BirthFrom"]) oMktActivity.BirthFrom = (DateTime)dr["BirthFrom"];
								if (DBNull.Value != dr["BirthTo"]) oMktActivity.BirthTo = (DateTime)dr["BirthTo"];
								// A NULL age is read as -1, the same value Clear uses for an unset
								// age.
								oMktActivity.AgeFrom = (int)dr["AgeFrom"];
								oMktActivity.AgeTo = (int)dr["AgeTo"];
								oMktActivity.StatoCivile = dr["StatoCivile"].ToString();
								oMktActivity.Cappello = dr["Cappello"].ToString();
								oMktActivity.Abito = dr["Abito"].ToString();
								oMktActivity.CapoSpalla = dr["CapoSpalla"].ToString();
								oMktActivity.Cintura = dr["Cintura"].ToString();
								oMktActivity.IntimoSup = dr["IntimoSup"].ToString();
								oMktActivity.IntimoInf = dr["IntimoInf"].ToString();
								oMktActivity.Scarpe = dr["Scarpe"].ToString();
								oMktActivity.Guanti = dr["Guanti"].ToString();

								// A new filter is created before the weekday keys are added, but a
								// stored ItemFilter blob further down replaces it entirely.
								oMktActivity.oItmFilter = new Marketing_ItemFilter();
								oMktActivity.oItmFilter.MktgCode = mktgcode;

								Dictionary<int, string> dict = new Dictionary<int, string>();
								List<string> slist = new List<string>(dr["DayWeekPrc"].ToString().Split(','));
								foreach (string str in slist)
								{
									int itmp = 0;

									// TryParse skips pieces that are not numbers, so an empty
									// column adds no days.
									if (Int32.TryParse(str, out itmp))
									{
										// The day name is the weekday of a fixed reference date (a
										// Saturday) plus key - 1 days, in the current culture; key
										// 1 gives Saturday's name and key 3 gives Monday's. A
										// repeated key in the column would make Add throw and end
										// the load through the catch.
										DateTime d = new DateTime(2008, 1, 12);
										oMktActivity.oItmFilter.WeekDayPurchase.Add(itmp, d.AddDays(itmp - 1).ToString("dddd", System.Globalization.CultureInfo.CurrentCulture));
									}
								}

								Dictionary<int, string> dictNo = new Dictionary<int, string>();
								List<string> slistNo = new List<string>(dr["DayWeekNotprc"].ToString().Split(','));
								foreach (string str in slistNo)
								{
									int itmp = 0;

									if (Int32.TryParse(str, out itmp))
									{
										// Same weekday naming as for the purchase days, here for
										// the days listed as not purchased.
										DateTime d = new DateTime(2008, 1, 12);
										oMktActivity.oItmFilter.WeekDayNotPurchase.Add(itmp, d.AddDays(itmp - 1).ToString("dddd", System.Globalization.CultureInfo.CurrentCulture));
									}
								}

								oMktActivity.CardLogged = (dr["CARDLOGGED"].ToString() == "Y") ? true : false;
								// Blob columns are deserialized and cast back to the types written
								// by the save paths; a NULL column leaves the object's current
								// value in place.
								if (dr["Addresses"] != DBNull.Value) { byte[] binaddresses = (byte[])dr["Addresses"]; oMktActivity.oAddresses = (Marketing_Addresses)this.DeserializzaOggetti(binaddresses); }
								if (dr["VendPoints"] != DBNull.Value) { byte[] binvendpoints = (byte[])dr["VendPoints"]; oMktActivity.oPDV = (Marketing_PDV)this.DeserializzaOggetti(binvendpoints); }
								// Deserialized types and counties are appended to the lists
								// already on the passed object, so entries already there are kept.
								if (dr["BPTypes"] != DBNull.Value) { byte[] carttypes = (byte[])dr["BPTypes"]; string[] arrctlist = (string[])this.DeserializzaOggetti(carttypes); foreach (string s in arrctlist) { oMktActivity.CardTypeList.Add(s); } }
								if (dr["Counties"] != DBNull.Value) { byte[] llist = (byte[])dr["Counties"]; string[] arrprovlist = (string[])this.DeserializzaOggetti(llist); foreach (string s in arrprovlist) { oMktActivity.ProvList.Add(s); } }
								// This runs after the weekday keys were added, so a non-null
								// ItemFilter blob replaces the filter and the weekday sets rebuilt
								// above are dropped.
								if (dr["ItemFilter"] != DBNull.Value) { byte[] boggfilter = (byte[])dr["ItemFilter"]; oMktActivity.oItmFilter = (Marketing_ItemFilter)this.DeserializzaOggetti(boggfilter); }

								// Keeps the loaded object as the shared working copy used by Clear
								// and the day-list methods.
								this.oMarketing = oMktActivity;
								return oMktActivity;
							}
						}
					}
					conn.Close();
				}
			}
			catch (Exception e)
			{
				// Read failures are recorded under "MKTGLOAD" and give null, the same result as a
				// code that is not found.
				ValidationErrors.Add(new ValidationError("MKTGLOAD", e.Message));
				return null;
			}
			finally
			{ }
			// Reached only when no row matched; unlike the catch path, no validation error is
			// added.
			return null;
		}

		/// <summary>
		/// Resets the shared oMarketing to empty defaults in place, without creating a new object,
		/// so any other holder of the same reference sees the reset.
		/// </summary>
		public void Clear()
		{
			oMarketing.MktgCode = "";
			oMarketing.MktgDescription = "";
			// A new DateTime is DateTime.MinValue, which is earlier than the save cutoff, so
			// cleared dates are stored as NULL.
			oMarketing.ActDate = new DateTime();
			oMarketing.Note = "";
			oMarketing.PeriodFromDate = new DateTime();
			oMarketing.PeriodToDate = new DateTime();
			oMarketing.PeriodFromDate2 = new DateTime();
			oMarketing.PeriodToDate2 = new DateTime();
			oMarketing.PeriodFromDate3 = new DateTime();
			oMarketing.PeriodToDate3 = new DateTime();

			oMarketing.PrjCod = "";

			oMarketing.ViaEMail = false;
			oMarketing.ViaSMS = false;
			oMarketing.ViaMailing = false;

			oMarketing.MailingAttachment = null;
			oMarketing.EMailAttachment = null;

			oMarketing.EMailText = "";
			oMarketing.SMSText = "";

			oMarketing.UsingExtSource = false;

			oMarketing.SveCod = "";
			oMarketing.SveSubCod = "";

			// The marital status is reset to the literal "Tutti".
			oMarketing.StatoCivile = "Tutti";

			// Nested objects and lists are replaced by new empty instances, so later Add calls and
			// the day-list setters have non-null targets.
			oMarketing.ProvList = new List<string>();
			oMarketing.oPDV = new Marketing_PDV();
			oMarketing.oAddresses = new Marketing_Addresses();
			oMarketing.oItmFilter = new Marketing_ItemFilter();

			// -1 marks the postal code and age ranges as unset, the same value LoadActivity uses
			// for a NULL age.
			oMarketing.CAP_From = -1;
			oMarketing.CAP_To = -1;
			oMarketing.AgeFrom = -1;
			oMarketing.AgeTo = -1;

			oMarketing.BirthFrom = new DateTime();
			oMarketing.BirthTo = new DateTime();

			oMarketing.CardTypeList = new List<string>();
			oMarketing.CustomerNamesList = new List<string>();
			oMarketing.ExtPath = "";
			oMarketing.Abito = "";
			oMarketing.CapoSpalla = "";
			oMarketing.Cappello = "";
			oMarketing.Cintura = "";
			oMarketing.Guanti = "";
			oMarketing.IntimoInf = "";
			oMarketing.IntimoSup = "";
			oMarketing.Scarpe = "";

			// After a reset the card-logged flag is true, while a NULL column on load reads as
			// false.
			oMarketing.CardLogged = true;
		}

		/// <summary>
		/// Replaces the purchase weekday keys of the shared filter with the given numbers and empty
		/// names; a non-numeric entry or a repeated number throws out of the method after the set
		/// was already cleared, otherwise it always returns true.
		/// </summary>
		public bool SetYesDayList(List<string> yesday)
		{
			oMarketing.oItmFilter.WeekDayPurchase.Clear();
			for (int i = 0; i < yesday.Count; i++)
			{
					oMarketing.oItmFilter.WeekDayPurchase.Add(Convert.ToInt32(yesday[i]), "");
			}
			return true;
		}
		/// <summary>
		/// Returns the purchase weekday keys of the shared filter as strings, in the dictionary's
		/// enumeration order; an empty set gives an empty list.
		/// </summary>
		public List<string> GetYesDayList() 
		{
			List<string> list = new List<string>();
			if (oMarketing.oItmFilter.WeekDayPurchase.Count > 0)
			{
				foreach (int i in oMarketing.oItmFilter.WeekDayPurchase.Keys)
				{
					list.Add(i.ToString());    
				}
			}
			return list;
		}
		/// <summary>
		/// Mirror of SetYesDayList for the not-purchased weekdays, with the same clearing first and
		/// the same throwing on bad or repeated entries.
		/// </summary>
		public bool SetNoDayList(List<string> noday)
		{
			oMarketing.oItmFilter.WeekDayNotPurchase.Clear();
			for (int i = 0; i < noday.Count; i++)
			{
				oMarketing.oItmFilter.WeekDayNotPurchase.Add(Convert.ToInt32 (noday[i]), "");
			}
			return true; 
		}
		/// <summary>
		/// Mirror of GetYesDayList for the not-purchased weekdays.
		/// </summary>
		public List<string> GetNoDayList() 
		{
			List<string> list = new List<string>();
			if (oMarketing.oItmFilter.WeekDayNotPurchase.Count > 0)
			{
				foreach (int i in oMarketing.oItmFilter.WeekDayNotPurchase.Keys)
				{
					list.Add(i.ToString());    
				}
			}
			return list;
		}


		/// <summary>
		/// Serializes the object with BinaryFormatter into a new byte array; if serialization
		/// throws, the error is recorded under "MKTGSERIALIZE" and null is returned instead.
		/// </summary>
		public byte[] SerializzaOggetti(ref object objtoserialize)
		{
			MemoryStream saveStream = new MemoryStream();
			try
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(saveStream, objtoserialize);
				byte[] savebyte = saveStream.ToArray();
				return savebyte;
			}
			catch(Exception e)
			{
				ValidationErrors.Add(new ValidationError("MKTGSERIALIZE", e.Message));
				return null;
			}
			finally
			{
				// The memory stream is closed on both the success and the failure path.
				saveStream.Close();
			}
		}

		/// <summary>
		/// Deserializes a byte array written by SerializzaOggetti and returns the object, which
		/// callers cast to the expected type; any failure is recorded under "MKTGDESERIALIZE" and
		/// gives null.
		/// </summary>
		public object DeserializzaOggetti(byte[] ofiltrobyte)
		{
			MemoryStream str = new MemoryStream(ofiltrobyte);
			try
			{
				BinaryFormatter bf2 = new BinaryFormatter();
				object o = (object)bf2.Deserialize(str);
				return o;
			}
			catch (Exception e)
			{
				ValidationErrors.Add(new ValidationError("MKTGDESERIALIZE", e.Message));
				return null;
			}
			finally
			{
				// The stream is closed whether deserialization succeeds or fails.
				str.Close();
			}
		}

    }
}
