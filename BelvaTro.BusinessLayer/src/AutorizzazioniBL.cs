/*
 * Stores and reads permission lists per user and warehouse and per department. Each list is kept
 * as one binary-serialized List<Autorizzazione> in the Autorizzazioni column of pelbevo_retail_whs
 * or pelbevo_retail_department. Readers fetch that blob and pass it to DeserializzaAut, whose
 * nested AutorizzazioniBinder refuses types outside an allowed set; writers build or change a list
 * and pass it through SerializzaAut into an UPDATE or INSERT. Bulk methods loop over users and
 * their warehouses and call the single-row update methods, with whscode "-1" meaning no specific
 * warehouse. SetDatabase must be called before any query, and the data methods catch their
 * failures and add them to a shared error list instead of throwing.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.BusinessObjects;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BelvaTro.BusinessLayer
{
    public class AutorizzazioniBL : BaseBL
    {
        /// <summary>
        /// Set only through SetDatabase and used by every query method; a call made before
        /// SetDatabase throws on this null field, and that method's catch turns it into a recorded
        /// error and a null or false result.
        /// </summary>
        private Database database;
        /// <summary>
        /// Errors pile up across calls; nothing in this class clears the list, so it holds every
        /// failure since the instance was created.
        /// </summary>
        private List<ValidationError> ValidationErrors = new List<ValidationError>();

        public void SetDatabase(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// ritorna gli errori se ce ne sono
        /// </summary>
        /// <returns></returns>
        public List<ValidationError> GetLastValidationErrors()
        {
            // The same list instance is returned, not a copy, so failures recorded later also
            // appear in a list the caller already holds.
            return this.ValidationErrors;
        }

        /// <summary>
        /// Turns a stored blob back into the permission list, or returns null and records the error
        /// when the bytes cannot be read as an accepted List&lt;Autorizzazione&gt;.
        /// </summary>
        public List<Autorizzazione> DeserializzaAut(byte[] oAutbyte)
        {
            MemoryStream ms = new MemoryStream(oAutbyte);
            List<Autorizzazione> oAutorizzazioneList = new List<Autorizzazione>();
 
            try
            {
                BinaryFormatter oFormatter = new BinaryFormatter();
                oFormatter.Binder = new AutorizzazioniBinder();
                // Deserialize asks the binder about each type named in the stream, and the binder
                // throws for a type it does not accept; a stream whose root is an accepted type
                // other than List<Autorizzazione> fails at this cast instead, and both cases land
                // in the catch.
                oAutorizzazioneList = (List<Autorizzazione>)oFormatter.Deserialize(ms);                
                return oAutorizzazioneList;
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "deserializza aut")); 
                return null;
            }
            finally
            {
                // Runs on both the success and the failure path, after the return value has been
                // computed.
                ms.Close();
            }       
        }

        /// <summary>
        /// No binder is set when writing, so the list passed here should contain only types
        /// AutorizzazioniBinder accepts, or it will be written and later refused by
        /// DeserializzaAut.
        /// </summary>
        public byte[] SerializzaAut(List<Autorizzazione> autList)
        {
            MemoryStream ms = new MemoryStream();
            try
            {
                BinaryFormatter oFormatter = new BinaryFormatter();
                oFormatter.Serialize(ms, autList);
                // ToArray copies just the written bytes, and it is taken before finally closes the
                // stream.
                byte[] oAutbyte = ms.ToArray();
                return oAutbyte;
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "serializza aut"));
                return null;
            }
            finally
            {
                ms.Close();
            }
        }

        /// <summary>
        /// Returns the list stored for one user and warehouse: an empty list when no row matches or
        /// the column is NULL, and null when the query fails or DeserializzaAut returns null after
        /// recording its own error. With whscode "-1" the warehouse is whichever single one the TOP
        /// 1 subquery yields for the user.
        /// </summary>
        public List<Autorizzazione> GetAutorizzazioniUtente(string user, string whscode)
        {
            var lista = new List<Autorizzazione>();
            byte[] oAut = null;
         
            try
            {
                string strsql = "Select Autorizzazioni from pelbevo_retail_whs " +
                                "where usercode=@user";
                if (whscode != "-1")
                {
                    strsql = strsql + " and whscode=@whscode ";
                }
                else
                {
                    //prendo il primo magazzino dell'utente
                    strsql = strsql + " and whscode in (Select top 1 whscode from pelbevo_retail_whs where usercode=@user )";
                }
                
                using (var dbc = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(dbc, "user", DbType.String, user);
                    // Added on both branches, although the "-1" branch's SQL does not reference
                    // @whscode.
                    database.AddInParameter(dbc, "whscode", DbType.String,whscode);
                    using (IDataReader dr = database.ExecuteReader(dbc))
                    {
                        // Only the first row is read, so any further matching rows are ignored.
                        if (dr.Read())
                        {
                            if (dr["Autorizzazioni"] != System.DBNull.Value) {
                                oAut = (byte[])dr["Autorizzazioni"];             
                            }
                        }
                    }
                }
                //deserializzo da vettore di byte a lista oggetto
                if (oAut != null)
                {
                    lista = DeserializzaAut(oAut);
                }
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "get aut"));
                lista = null;
            }
            return lista;
         }

        /// <summary>
        /// Replaces the stored list with the serialized lista. With whscode "-1" the WHERE filters
        /// on the user only, so every warehouse row of that user is overwritten;
        /// GetAutorizzazioniUtente reads only one warehouse for the same "-1". The result is true
        /// whenever the statement runs, even if it matched no row, because resp is not inspected.
        /// </summary>
        public bool UpdateAutorizzazioni(List<Autorizzazione> lista, string user, string whscode)
        {
           
            bool retVal = false;
            try
            {
                //trasformo in byte da ripristinare poi nel campo tipo image
                byte[] oAut = SerializzaAut(lista);

                string strsql = " Update pelbevo_retail_whs set Autorizzazioni=@aut where usercode=@user ";
                if(whscode != "-1")
                {
                    strsql = strsql + " and whscode=@whscode";
                }
                
                int resp = 0;
                using (var dbc = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(dbc, "user", DbType.String, user);
                    database.AddInParameter(dbc, "whscode", DbType.String, whscode);
                    database.AddInParameter(dbc, "aut", DbType.Binary, oAut);
                    resp = database.ExecuteNonQuery(dbc);
                }
                retVal = true;
            }
            catch (Exception ex)
            {
                
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "update aut"));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Same read pattern as GetAutorizzazioniUtente, keyed by department Code: an empty list
        /// for no row or a NULL column, null on failure.
        /// </summary>
        public List<Autorizzazione> GetAutorizzazioniReparto(string depCode)
        {
            var lista = new List<Autorizzazione>();
            byte[] oAut = null;

            try
            {
                string strsql = "Select Autorizzazioni from pelbevo_retail_department " +
                                "where Code=@code";
              
                using (var dbc = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(dbc, "code", DbType.String, depCode);
                    using (IDataReader dr = database.ExecuteReader(dbc))
                    {
                        if (dr.Read())
                        {
                            if (dr["Autorizzazioni"] != System.DBNull.Value)
                            {
                                oAut = (byte[])dr["Autorizzazioni"];
                            }
                        }
                    }
                }
                //deserializzo da vettore di byte a lista oggetto
                if (oAut != null)
                {
                    lista = DeserializzaAut(oAut);
                }
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "get aut"));
                lista = null;
            }
            return lista;
        }

        /// <summary>
        /// Lists the distinct non-NULL warehouse codes of a user. Both "no warehouses" and a
        /// failure give null, and the bulk update loops skip the user in either case.
        /// </summary>
        public List<string> GetAutWhsUtente(string user)
        {
            var lista = new List<string>();
         

            try
            {
                string strsql = "SELECT DISTINCT(whscode) AS whscode FROM pelbevo_retail_whs WHERE usercode=@user";

                using (var dbc = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(dbc, "user", DbType.String, user);
                    using (IDataReader dr = database.ExecuteReader(dbc))
                    {
                        while (dr.Read())
                        {
                            if (dr["whscode"] != System.DBNull.Value)
                            {
                                lista.Add((string)dr["whscode"]);
                            }
                        }
                    }
                }

                if(lista.Count == 0)
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "get aut"));
                lista = null;
            }
            return lista;
        }

        /// <summary>
        /// Writes a department's list. A new pelbevo_retail_department row is inserted only when
        /// the department has no stored permissions and no row at all; otherwise the existing row's
        /// Autorizzazioni is overwritten.
        /// </summary>
        public bool UpdateAutorizzazioniReparto(List<Autorizzazione> lista, string repCode)
        {

            bool retVal = false;
            try
            {
                //prima di tutto controllo se il reparto è stato inizializzato cioè se esiste sulla tabella
                List<Autorizzazione> listaAutAttuale = GetAutorizzazioniReparto(repCode);

                //trasformo in byte da ripristinare poi nel campo tipo image
                byte[] oAut = SerializzaAut(lista);

                // An existing row with NULL or empty permissions also gives Count 0: it is updated,
                // not inserted again. If the lookup failed and returned null, this line throws and
                // the error is caught below.
                bool esiste;
                using (var chk = database.GetSqlStringCommand("select count(*) from pelbevo_retail_department where Code = @code"))
                {
                    database.AddInParameter(chk, "code", DbType.String, repCode);
                    esiste = Convert.ToInt32(database.ExecuteScalar(chk)) > 0;
                }
                if (listaAutAttuale.Count == 0 && !esiste){
                    string strsql = " INSERT INTO pelbevo_retail_department (Code,Autorizzazioni) VALUES (@code, @aut)";
                    using (var dbc = database.GetSqlStringCommand(strsql))
                    {
                        database.AddInParameter(dbc, "code", DbType.String, repCode);
                        database.AddInParameter(dbc, "aut", DbType.Binary, oAut);                        
                        database.ExecuteNonQuery(dbc);
                    }
                }
                else
                {
                    string strsql = " Update pelbevo_retail_department set Autorizzazioni=@aut where Code=@code ";

                    using (var dbc = database.GetSqlStringCommand(strsql))
                    {
                        database.AddInParameter(dbc, "code", DbType.String, repCode);
                        database.AddInParameter(dbc, "aut", DbType.Binary, oAut);
                        database.ExecuteNonQuery(dbc);
                    }
                }
               
                // Reached once either statement has run; neither branch looks at how many rows
                // were affected.
                retVal = true;
            }
            catch (Exception ex)
            {

                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "update aut for department"));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Writes the same list to each user in turn with whscode "-1", so all warehouse rows of
        /// each user are replaced. It stops at the first user whose update fails and returns false,
        /// and users already written keep the new list because the loop opens no transaction. An
        /// empty usersList returns false.
        /// </summary>
        public bool UpdateAutorizzazioniListaUtenti(List<Autorizzazione> lista, string[] usersList)
        {

            bool retVal = false;
            try
            {
                foreach (string user in usersList)
                {
                    //modifico ogni utente selezionato
                    if (UpdateAutorizzazioni(lista, user, "-1"))
                    {
                        retVal = true;                        
                    }
                    else
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {

                // UpdateAutorizzazioni catches its own errors, so this catch handles failures of
                // the loop itself, such as a null usersList.
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "update aut for users list"));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Applies one permission to every warehouse of every listed user through
        /// UpdateSingleAutorizzazione, skipping users with no warehouses. A failed update breaks
        /// only the inner warehouse loop, so later users are still processed and retVal ends up
        /// holding the outcome of the most recent warehouse update attempted. It stays false if no
        /// listed user has a warehouse.
        /// </summary>
        public bool UpdateSingleAutListaUtenti(Autorizzazione singleAut, List<string> usersList)
        {
            bool retVal = false;
            try
            {
                foreach (string user in usersList)
                {
                    List<string> whsList = GetAutWhsUtente(user);
                    if (whsList == null)
                    {
                        continue;
                    }

                    foreach (string whs in whsList)
                    {
                        //modifico ogni utente selezionato
                        if (UpdateSingleAutorizzazione(singleAut, user, whs))
                        {
                            retVal = true;
                        }
                        else
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "update singleAut for users list"));
                retVal = false;
            }
            return retVal;
        }
        /// <summary>
        /// Same loop as UpdateSingleAutListaUtenti, but each warehouse row gets the whole autsList
        /// through UpdateAutorizzazioni, replacing the stored list rather than merging into it.
        /// </summary>
        public bool UpdateAutListaUtenti(List<Autorizzazione> autsList, List<string> usersList)
        {
            bool retVal = false;
            try
            {
                foreach (string user in usersList)
                {
                    List<string> whsList = GetAutWhsUtente(user);
                    if (whsList == null)
                    {
                        continue;
                    }

                    foreach (string whs in whsList)
                    {
                        //modifico ogni utente selezionato
                        if (UpdateAutorizzazioni(autsList, user,whs))
                        {
                            retVal = true;
                        }
                        else
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "update singleAut for users list"));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Read-modify-write of one permission: it loads the user's list, replaces the Valore of
        /// the entry with the same Chiave or appends singleAut, and writes the list back. singleAut
        /// itself is changed (Usercode) and, when appended, stored as that same object. If the load
        /// returns null, FindIndex throws and the catch returns false; if no row exists, the empty
        /// list gains one entry but the UPDATE matches nothing and still returns true. With whscode
        /// "-1" the list comes from one warehouse, but the UPDATE covers all the user's rows.
        /// </summary>
        public bool UpdateSingleAutorizzazione(Autorizzazione singleAut, string user, string whscode)
        {
            bool retVal = false;
            try
            {
                //imposto lo user code della singola autorizzazione
                singleAut.Usercode = user;

                //carico le autorizzazioni dell'utente
                List<Autorizzazione> listaAut = GetAutorizzazioniUtente(user, whscode);
                //trovo la lista recuperata quella da modificare
                int index = listaAut.FindIndex(a => a.Chiave == singleAut.Chiave);
                // Example: stored keys A and B with singleAut keyed B give index 1 and only B's
                // Valore changes; keyed C gives -1 and the list grows to three entries.
                if (index >= 0)
                {
                    //se l'ho trovata imposto il suo valore uguale a quello
                    //della singola autorizzazione che è arrivata
                    listaAut[index].Valore = singleAut.Valore;
                }
                else
                {
                    //altrimenti la aggiungo
                    listaAut.Add(singleAut);
                }

                //ripristino la lista                
                byte[] oAut = SerializzaAut(listaAut);

                //aggiorno tabella
                string strsql = " Update pelbevo_retail_whs set Autorizzazioni=@aut where usercode=@user ";
                if (whscode != "-1")
                {
                    strsql = strsql + " and whscode=@whscode";
                }
                
                int resp = 0;
                using (var dbc = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(dbc, "user", DbType.String, user);
                    database.AddInParameter(dbc, "whscode", DbType.String, whscode);
                    database.AddInParameter(dbc, "aut", DbType.Binary, oAut);
                    resp = database.ExecuteNonQuery(dbc);
                }
                retVal = true;
            }
            catch (Exception ex)
            {

                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "update aut"));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Resets a department to default permissions. It takes every pelbevo_retail_aut row whose
        /// Father is neither NULL nor '-1', uses ValDef as each value, and writes the list through
        /// UpdateAutorizzazioniReparto, which replaces any list already stored.
        /// </summary>
        public bool InitAutorizzazioniReparto(string depCode)
        {
            bool retVal = false;

            try
            {

                string strsql = "Select Chiave, NomeBreve, Descrizione, ValDef from pelbevo_retail_aut " +
                                "where ISNULL(Father, '-1')<>'-1' ";
                using (var dbc = database.GetSqlStringCommand(strsql))
                {
                    var lista = new List<Autorizzazione>();                    
                    using (IDataReader dr = database.ExecuteReader(dbc))
                    {
                        while (dr.Read())
                        {
                            Autorizzazione nuovaAut = new Autorizzazione();
                            // Unboxing to Funzione works only when the column value is boxed as
                            // the enum's underlying type, and a NULL ValDef fails the string cast;
                            // either exception ends in the catch with false.
                            nuovaAut.Chiave = (Funzione)dr["Chiave"];
                            nuovaAut.Valore = (string)dr["ValDef"];
                            nuovaAut.Usercode = "-1";

                            lista.Add(nuovaAut);
                        }
                    }
                    // UpdateAutorizzazioniReparto records its own errors, so a false result here
                    // leaves retVal false without adding a second entry.
                    if (UpdateAutorizzazioniReparto(lista, depCode))
                    {
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "init aut reparto: " + depCode));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Copies the chiave/valore rows of pelbevo_retailuser_aut for one user into the serialized
        /// list stored in pelbevo_retail_whs. With whscode "-1" the source rows come from the
        /// user's TOP 1 warehouse, while UpdateAutorizzazioni then writes the list to all of the
        /// user's warehouse rows. If no source rows match, an empty list is written over what was
        /// stored.
        /// </summary>
        public bool MigraVecchieAutorizzazioni(string user, string whscode)
        {
            bool retVal = false;

            try
            {

                string strsql = "Select chiave, valore from pelbevo_retailuser_aut " +
                                "where usercode=@user";
                if (whscode != "-1")
                {
                    strsql = strsql + " and whscode=@whscode";
                }
                else {
                    strsql = strsql + " and whscode in (Select top 1 whscode from pelbevo_retail_whs where usercode=@user )";
                }
                
                
                using (var dbc = database.GetSqlStringCommand(strsql))
                {
                    database.AddInParameter(dbc, "user", DbType.String, user);
                    database.AddInParameter(dbc, "whscode", DbType.String, whscode);
                    var lista = new List<Autorizzazione>();
                    using (IDataReader dr = database.ExecuteReader(dbc))
                    {
                        while (dr.Read())
                        {
                            Autorizzazione nuovaAut = new Autorizzazione();

                            nuovaAut.Chiave = (Funzione)dr["chiave"];
                            nuovaAut.Valore = (string)dr["valore"];
                            nuovaAut.Usercode = user;

                            lista.Add(nuovaAut);
                        }
                    }

                    if (UpdateAutorizzazioni(lista, user, whscode))
                    {
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "migra aut"));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Returns one entry per pelbevo_retail_aut row with ValDef as its value, including the
        /// top-level rows that InitAutorizzazioniReparto leaves out; Usercode is not set, and
        /// failure gives null.
        /// </summary>
        public List<Autorizzazione> GetAutBase()
        {
            var lista = new List<Autorizzazione>();
           
            try
            {
                string strsql = "Select Chiave, Descrizione, Isnull(father,-1)Father , ValDef " +
                                "from pelbevo_retail_aut";

                using (var dbc = database.GetSqlStringCommand(strsql))
                {
                    using (IDataReader dr = database.ExecuteReader(dbc))
                    {
                        while (dr.Read())
                        {
                            Autorizzazione nuovaAut = new Autorizzazione();
                            nuovaAut.Chiave = (Funzione)dr["Chiave"];
                            nuovaAut.Valore = (string)dr["ValDef"];

                            lista.Add(nuovaAut);
                        }
                    }                   
                }
            }
            catch (Exception ex)
            {
                ValidationErrors.Add(new ValidationError("AUTBL", ex.Message + " " + ex.StackTrace, "aut base"));
                lista = null;
            }
            return lista;
        }

        /// <summary>
        /// limita i tipi ammessi nella deserializzazione delle autorizzazioni, e dei filtri e delle richieste
        /// di stampa che arrivano dai client, ai business objects
        /// </summary>
        public sealed class AutorizzazioniBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the name carried by the stream through Type.GetType; a name that does not
            /// resolve gives null, which IsAmmesso rejects, so unknown and disallowed types both
            /// end in the SerializationException.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type tipo = Type.GetType(typeName + ", " + assemblyName);
                if (IsAmmesso(tipo))
                {
                    return tipo;
                }
                throw new SerializationException("Tipo non ammesso: " + typeName);
            }

            private static bool IsAmmesso(Type tipo)
            {
                if (tipo == null)
                {
                    return false;
                }
                // Any type from the assembly of Autorizzazione is accepted, as are primitives,
                // enums from any assembly and the listed framework value types.
                if (tipo.Assembly == typeof(Autorizzazione).Assembly || tipo.IsPrimitive || tipo.IsEnum
                    || tipo == typeof(string) || tipo == typeof(decimal) || tipo == typeof(DateTime) || tipo == typeof(Guid))
                {
                    return true;
                }
                // Autorizzazione derives from EntityBase (another assembly), whose ExtProperties
                // dictionary is stored with its pairs and its string comparer.
                if (tipo == typeof(EntityBase) || tipo == typeof(Dictionary<string, object>) || tipo == typeof(KeyValuePair<string, object>)
                    || tipo == EqualityComparer<string>.Default.GetType())
                {
                    return true;
                }
                // Example: string[] passes because string does, while object[] fails because
                // object matches no rule.
                if (tipo.IsArray)
                {
                    return IsAmmesso(tipo.GetElementType());
                }
                // Otherwise only List and Nullable are accepted among generic types, and every type
                // argument must be accepted too; for example List<Autorizzazione> passes.
                if (tipo.IsGenericType)
                {
                    Type def = tipo.GetGenericTypeDefinition();
                    if (def == typeof(List<>) || def == typeof(Nullable<>))
                    {
                        return tipo.GetGenericArguments().All(IsAmmesso);
                    }
                }
                return false;
            }
        }
    }
}
