/*
 * Builds a printable address from up to seven parts, using a per-country format template read from
 * the database, and reads countries and provinces into Nazione and Provincia objects.
 * GetFormattedAddress looks up the template for the country code. It may then replace the state
 * and country codes with their names through GetProvincia and GetNazione, applies case rules, and
 * joins the parts in template order. The list and lookup methods each run a query and pass every
 * row to PopolaNazione or PopolaProvincia. Those mappers read columns by name, so each query must
 * return the columns they read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.BusinessObjects;
using System.Data.Common;

namespace BelvaTro.BusinessLayer
{
    public class IndirizziBL : BaseBL
    {

        /// <summary>
        /// The template refers to the parameters as $1 to $7 in this order, and str_6_Country must
        /// be the country code used to find the template. Any exception is logged and the address
        /// built so far is returned. A country with no template gives an empty string.
        /// </summary>
        public string GetFormattedAddress(string str_1_Street
                                          , string str_2_City
                                          , string str_3_PostCode
                                          , string str_4_County
                                          , string str_5_State
                                          , string str_6_Country
                                          , string str_7_Block)
        {
            string address = string.Empty;
            try
            {                
                // Joins the country to its address format through the country's AddrFormat code;
                // only the first row read is used.
                string idr_queryAddrFrmt = "SELECT Format FROM OADF T0 with(nolock) JOIN OCRY T1 with(nolock) ON T0.Code = T1.AddrFormat WHERE T1.Code = @country";
                using (DbCommand cmdAddrFrmt = database.GetSqlStringCommand(idr_queryAddrFrmt))
                {
                    database.AddInParameter(cmdAddrFrmt, "country", DbType.String, str_6_Country);
                    using (IDataReader dr = database.ExecuteReader(cmdAddrFrmt))
                    {
                        if (dr.Read())
                        {
                            // The template is tested with plain substring checks, so a marker such
                            // as "$5[UD" matches both the name test below and the "$5[U"
                            // upper-case test, giving the state name in upper case.
                            string format = dr["Format"].ToString();
                            //Replace EnumMode with String
                            if (format.Contains("$5[D") | format.Contains("$5[UD") | format.Contains("$5[OD") | format.Contains("$5[PD"))
                                str_5_State = GetProvincia(str_5_State, str_6_Country).Name;


                            // Runs after the state lookup, because GetProvincia still needs
                            // str_6_Country as a code, not as a name.
                            if (format.Contains("$6[D") | format.Contains("$6[UD") | format.Contains("$6[OD") | format.Contains("$6[PD"))
                                str_6_Country = GetNazione(str_6_Country).Name;

                            // Case rules run in a fixed order: upper, then lower, then
                            // first-letter capital. When one part has several markers, the later
                            // step wins, so "$1[U" plus "$1[P" turns "via roma" into "VIA ROMA"
                            // and then "Via roma".
                            if (format.Contains("$1[U")) str_1_Street = str_1_Street.ToUpper();
                            if (format.Contains("$2[U")) str_2_City = str_2_City.ToUpper();
                            if (format.Contains("$3[U")) str_3_PostCode = str_3_PostCode.ToUpper();
                            if (format.Contains("$4[U")) str_4_County = str_4_County.ToUpper();
                            if (format.Contains("$5[U")) str_5_State = str_5_State.ToUpper();
                            if (format.Contains("$6[U")) str_6_Country = str_6_Country.ToUpper();
                            if (format.Contains("$7[U")) str_7_Block = str_7_Block.ToUpper();

                            if (format.Contains("$1[O")) str_1_Street = str_1_Street.ToLower();
                            if (format.Contains("$2[O")) str_2_City = str_2_City.ToLower();
                            if (format.Contains("$3[O")) str_3_PostCode = str_3_PostCode.ToLower();
                            if (format.Contains("$4[O")) str_4_County = str_4_County.ToLower();
                            if (format.Contains("$5[O")) str_5_State = str_5_State.ToLower();
                            if (format.Contains("$6[O")) str_6_Country = str_6_Country.ToLower();
                            if (format.Contains("$7[O")) str_7_Block = str_7_Block.ToLower();

                            // Capitalizes only the first character of the whole string and
                            // lowercases the rest, so "SAN MARCO" becomes "San marco".
                            if (format.Contains("$1[P")) str_1_Street = str_1_Street.Substring(0, 1).ToUpper() + str_1_Street.Substring(1).ToLower();
                            if (format.Contains("$2[P")) str_2_City = str_2_City.Substring(0, 1).ToUpper() + str_2_City.Substring(1).ToLower();
                            if (format.Contains("$3[P")) str_3_PostCode = str_3_PostCode.Substring(0, 1).ToUpper() + str_3_PostCode.Substring(1).ToLower();
                            if (format.Contains("$4[P")) str_4_County = str_4_County.Substring(0, 1).ToUpper() + str_4_County.Substring(1).ToLower();
                            if (format.Contains("$5[P")) str_5_State = str_5_State.Substring(0, 1).ToUpper() + str_5_State.Substring(1).ToLower();
                            if (format.Contains("$6[P")) str_6_Country = str_6_Country.Substring(0, 1).ToUpper() + str_6_Country.Substring(1).ToLower();
                            if (format.Contains("$7[P")) str_7_Block = str_7_Block.Substring(0, 1).ToUpper() + str_7_Block.Substring(1).ToLower();
                            // The text before the first '$' becomes its own piece, and that piece
                            // is empty when the template starts with '$'.
                            string[] details = format.Split('$');

                            for (int i = 0; i <= details.Length - 1; i++)
                            {
                                string detail = details[i];
                                // Only the first character of each piece is checked. A digit
                                // appends that part plus a space, N appends a line break, L
                                // appends nothing, and anything else, including an empty piece,
                                // appends one space. For example, "$1$N$3 $2" splits into "", "1",
                                // "N", "3 ", "2" and yields a space, the street and a space, a
                                // line break, the post code, a space, the city and a space.
                                if (detail.StartsWith("1"))  //str_1_Street
                                    address += str_1_Street + " ";
                                else if (detail.StartsWith("2"))  //str_2_City
                                    address += str_2_City + " ";
                                else if (detail.StartsWith("3"))  //str_3_PostCode
                                    address += str_3_PostCode + " ";
                                else if (detail.StartsWith("4"))  //str_4_County
                                    address += str_4_County + " ";
                                else if (detail.StartsWith("5"))  //str_5_State
                                    address += str_5_State + " ";
                                else if (detail.StartsWith("6"))  //str_6_Country
                                    address += str_6_Country + " ";
                                else if (detail.StartsWith("7"))  //str_7_Block
                                    address += str_7_Block + " ";
                                else if (detail.StartsWith("N")) //A capo
                                    address += Environment.NewLine;
                                else if (!detail.StartsWith("L"))  //Vuoto 
                                    address += " ";
                                else
                                    address += string.Empty; // L: nessun testo, l'indirizzo già composto resta
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is swallowed, so callers get whatever text was appended before the
                // failure instead of an exception.
                Logger.Error(ex);
            }
            return address;
        }

        /// <summary>
        /// Countries without an ISO table row get NumericCode -1, and those without an ICAO code
        /// get an empty string.
        /// </summary>
        public virtual List<Nazione> GetNazioni()
        {
            List<Nazione> ret = new List<Nazione>();
			string query = string.Format(@"select Code, Name, TaxIdDigts, isnull(cc.NumericCode, -1) as NumericCode, isnull(ocry.U_IcaoCode, '') as IcaoCode
                           from ocry 
                           left join pelbevo_countryisocode cc on cc.Alpha2 = ocry.Code 
                           Order by Name ");

			// Added before reading, so the empty-code placeholder stays at index 0, ahead of the
			// name-sorted rows.
			ret.Add(new Nazione { Code = "", Name = "Nessuna selezione" });

            using (IDataReader idrNaz = database.ExecuteReader(CommandType.Text, query))
            {
                while (idrNaz.Read())
                {
                    ret.Add(PopolaNazione(idrNaz));
                }
            }
            return ret;
        }

        /// <summary>
        /// The argument is compared with the Country column, so this returns the placeholder
        /// followed by every province of that country; an unknown country yields only the
        /// placeholder.
        /// </summary>
        public virtual List<Provincia> GetProvince(string codeProvincia)
        {
            List<Provincia> ret = new List<Provincia>();
            string query = "Select Code, Country, Name \r\n                           from ocst \r\n                           where Country = @nazione";

			ret.Add(new Provincia { Code = "", Country = "", Name = "Nessuna selezione" });

            using (DbCommand sqlIdrNaz = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(sqlIdrNaz, "nazione", DbType.String, codeProvincia);
                using (IDataReader idr = database.ExecuteReader(sqlIdrNaz))
                {
                    while (idr.Read())
                    {
                        ret.Add(PopolaProvincia(idr));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Matches on Code alone and takes the first row read, or returns null. With no ORDER BY,
        /// the query does not decide which row comes back when a code exists for several countries.
        /// </summary>
        public virtual Provincia GetProvincia(string codeProvincia)
        {
            Provincia ret = null;
            string query = "Select Code, Country, Name \r\n                           from ocst \r\n                           where Code = @provincia";

            using (DbCommand sqlIdrNaz = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(sqlIdrNaz, "provincia", DbType.String, codeProvincia);
                using (IDataReader idr = database.ExecuteReader(sqlIdrNaz))
                {
                    if (idr.Read()) ret = PopolaProvincia(idr);
                }
            }
            return ret;
        }

        /// <summary>
        /// Matches both Code and Country, returning null when nothing matches. GetFormattedAddress
        /// reads Name directly from this result.
        /// </summary>
        public virtual Provincia GetProvincia(string codeProvincia, string codeNazione)
        {
            Provincia ret = null;
            string query = "Select Code, Country, Name \r\n                           from ocst \r\n                           where Code = @provincia and Country = @Country";

            using (DbCommand sqlIdrNaz = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(sqlIdrNaz, "provincia", DbType.String, codeProvincia);
                database.AddInParameter(sqlIdrNaz, "Country", DbType.String, codeNazione);
                using (IDataReader idr = database.ExecuteReader(sqlIdrNaz))
                {
                    if (idr.Read()) ret = PopolaProvincia(idr);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns null when no country has this code, with the same -1 and empty-string fallbacks
        /// as GetNazioni.
        /// </summary>
        public virtual Nazione GetNazione(string codeNazione)
        {
            Nazione ret = null;
            string query = @"select Code, Name, TaxIdDigts, isnull(cc.NumericCode, -1) as NumericCode, isnull(ocry.U_IcaoCode, '') as IcaoCode
                           from ocry 
                           left join pelbevo_countryisocode cc on cc.Alpha2 = ocry.Code
                           where Code = @nazione";

            using (DbCommand sqlIdrNaz = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(sqlIdrNaz, "nazione", DbType.String, codeNazione);
                using (IDataReader idr = database.ExecuteReader(sqlIdrNaz))
                {
                    if (idr.Read()) ret = PopolaNazione(idr);
                }
            }
            return ret;
        }

        /// <summary>
        /// Filters on the ISO table's NumericCode, so only countries that have a row there can be
        /// found.
        /// </summary>
        public virtual Nazione GetNazioneByIsoCode(string isoCode)
        {
            Nazione ret = null;
            string query = @"select Code, Name, TaxIdDigts, isnull(cc.NumericCode, -1) as NumericCode, isnull(ocry.U_IcaoCode, '') as IcaoCode
                           from ocry 
                           left join pelbevo_countryisocode cc on cc.Alpha2 = ocry.Code
                           where cc.NumericCode = @isoCode";

            using (DbCommand sqlIdrNaz = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(sqlIdrNaz, "@isoCode", DbType.String, isoCode);
                using (IDataReader idr = database.ExecuteReader(sqlIdrNaz))
                {
                    if (idr.Read()) ret = PopolaNazione(idr);
                }
            }
            return ret;
        }

        /// <summary>
        /// Matches the U_IcaoCode column of ocry and returns null when no row matches.
        /// </summary>
        public virtual Nazione GetNazioneByIcaoCode(string icaoCode)
        {
            Nazione ret = null;
            string query = @"select Code, Name, TaxIdDigts, isnull(cc.NumericCode, -1) as NumericCode, isnull(ocry.U_IcaoCode, '') as IcaoCode
                           from ocry 
                           left join pelbevo_countryisocode cc on cc.Alpha2 = ocry.Code
                           where ocry.U_IcaoCode = @icaoCode";

            using (DbCommand sqlIdrNaz = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(sqlIdrNaz, "@icaoCode", DbType.String, icaoCode);
                using (IDataReader idr = database.ExecuteReader(sqlIdrNaz))
                {
                    if (idr.Read()) ret = PopolaNazione(idr);
                }
            }
            return ret;
        }

        /// <summary>
        /// Expects the Code, Country and Name columns that every ocst query here selects.
        /// </summary>
        private Provincia PopolaProvincia(IDataReader rd)
        {
            Provincia ret = new Provincia();
            ret.Code = rd["Code"].ToString();
            ret.Country = rd["Country"].ToString();
            ret.Name = rd["Name"].ToString();
            return ret;
        }

        private Nazione PopolaNazione(IDataReader rd)
        {
            Nazione ret = new Nazione();
            ret.Code = rd["Code"].ToString();
            ret.Name = rd["Name"].ToString();
            // The isnull in the queries turns a missing ISO row into -1, so this parse sees "-1"
            // and not an empty value.
            ret.NumericISOCode = Int16.Parse(rd["NumericCode"].ToString());
            // A NULL TaxIdDigts becomes 0; any other value is parsed as a 16-bit number.
            ret.TaxIdDigits = DBNull.Value.Equals(rd["TaxIdDigts"]) ? (short)0 : Int16.Parse(rd["TaxIdDigts"].ToString()); 
            ret.IcaoCode = rd["IcaoCode"].ToString();
            return ret;
        }

    }
}
