// Stand-in for the TelnoVex R1Engine gateway client: the remote customer service is kept in memory (static, shared by
// every gateway of the process, no network). Saving a customer gives it and its fidelities server ids; look-ups and
// searches answer from what was saved; an update replaces the customer with the same card number (or adds it).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BelvaTro.BusinessObjects;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TelnoVex.R1Engine.BL.Contracts;

namespace TelnoVex.R1Engine.BL
{
    public class R1EngineGatewayAPI
    {
        private static readonly object sync = new object();
        private static readonly List<ClienteContract> clienti = new List<ClienteContract>();
        private static int lastClienteId;
        private static int lastFidelityId;

        private Database database;

        public static R1EngineGatewayAPI GetInstance()
        {
            return new R1EngineGatewayAPI();
        }

        // Configures the gateway for the company database it works for; the scope ("*" = every store) does not
        // matter here, the in-memory service serves every scope.
        public void Init(string ambito, Database database)
        {
            this.database = database;
        }

        // Builds the contract of a card row and the SYS_CLIENTI_FIDELITY rows of its data set. onlyValue tells whether the contract
        // can go to the service: only once the gateway is configured and the card has a number.
        public ClienteContract MakeClienteContract(DataSet cardobj, DataRow card, bool nuovo, ref bool onlyValue)
        {
            ClienteContract contract = new ClienteContract();
            foreach (DataColumn column in card.Table.Columns)
            {
                object value = card[column];
                switch (column.ColumnName.ToLowerInvariant())
                {
                    case "numcard":
                        contract.NumCard = value == DBNull.Value ? 0 : Convert.ToInt64(value);
                        break;
                    case "cardid":
                        contract.CardID = value == DBNull.Value ? "" : value.ToString();
                        break;
                    case "onserver":
                        contract.Id = nuovo || value == DBNull.Value ? 0 : Convert.ToInt32(value);
                        break;
                    default:
                        if (value != DBNull.Value)
                            contract.Fields[column.ColumnName] = value;
                        break;
                }
            }
            if (contract.CardID == null)
                contract.CardID = "";

            DataTable fidelities = cardobj == null ? null : cardobj.Tables["SYS_CLIENTI_FIDELITY"];
            if (fidelities != null)
            {
                foreach (DataRow row in fidelities.Rows)
                {
                    contract.Fidelities.Add(new FidelityContract
                    {
                        NumCard = contract.NumCard,
                        CodFidelity = (string)Get(row, "CodFidelity") ?? "",
                        Attivo = (string)Get(row, "Attivo") ?? "N",
                        Predefinita = (string)Get(row, "Predefinita") ?? "N",
                        Canale = (string)Get(row, "Canale"),
                        ID_Cluster = Convert.ToInt32(Get(row, "ID_Cluster") ?? 0),
                        DataAssociazioneCliente = (DateTime?)Get(row, "DataAssociazioneCliente"),
                        DataBlocco = (DateTime?)Get(row, "DataBlocco"),
                        NegozioBlocco = (string)Get(row, "NegozioBlocco")
                    });
                }
            }
            // A card with a CardID and no fidelity gets its default fidelity from the CardID.
            if (contract.Fidelities.Count == 0 && contract.CardID.Trim() != "")
            {
                contract.Fidelities.Add(new FidelityContract
                {
                    NumCard = contract.NumCard,
                    CodFidelity = contract.CardID,
                    Attivo = "Y",
                    Predefinita = "Y",
                    Canale = "N",
                    ID_Cluster = 1,
                    DataAssociazioneCliente = contract.Fields.TryGetValue("DataRegistrazione", out object registrata) ? registrata as DateTime? : null
                });
            }

            onlyValue = database != null && contract.NumCard > 0;
            return contract;
        }

        public ContractResult<T> SaveCliente<T>(T contract) where T : ClienteContract
        {
            lock (sync)
            {
                ContractResult<T> result = Validate<T>(contract);
                if (result != null)
                    return result;
                if (clienti.Any(c => c.NumCard == contract.NumCard))
                    return Failure<T>(string.Format("Il cliente con card {0} è già presente", contract.NumCard));
                return Ok((T)Store(contract, null));
            }
        }

        public ContractResult<T> UpdateCliente<T>(T contract) where T : ClienteContract
        {
            lock (sync)
            {
                ContractResult<T> result = Validate<T>(contract);
                if (result != null)
                    return result;
                return Ok((T)Store(contract, clienti.FirstOrDefault(c => c.NumCard == contract.NumCard)));
            }
        }

        public ContractResult<T> Cliente<T>(int idEngine) where T : ClienteContract
        {
            lock (sync)
            {
                ClienteContract found = clienti.FirstOrDefault(c => c.Id == idEngine);
                return found == null ? Failure<T>(string.Format("Cliente {0} non trovato", idEngine)) : Ok((T)found.Copy());
            }
        }

        public ContractResult<T> ClienteByNumCard<T>(long numCard) where T : ClienteContract
        {
            lock (sync)
            {
                ClienteContract found = clienti.FirstOrDefault(c => c.NumCard == numCard);
                return found == null ? Failure<T>(string.Format("Card {0} non trovata", numCard)) : Ok((T)found.Copy());
            }
        }

        // Same match as the local card search: tipoFiltro names the fields ('/'-separated, all when empty), the
        // words of chiave must appear in that order in them; soloPadri keeps the cards not linked to another one.
        public ContractSearchResponseResult<T> ClientiFilter<T>(string chiave, bool soloPadri, string tipoFiltro) where T : ClienteContract
        {
            string[] words = (chiave ?? "").ToUpperInvariant().Split(' ');
            Regex pattern = new Regex(string.Join(".*", words.Select(Regex.Escape)), RegexOptions.Singleline);
            string[] campi = (tipoFiltro ?? "").Split('/').Select(f => f.Trim()).Where(f => f != "").ToArray();
            lock (sync)
            {
                List<T> results = new List<T>();
                foreach (ClienteContract cliente in clienti)
                {
                    IEnumerable<string> names = campi.Length > 0 ? campi : new[] { "NumCard", "CardID" }.Concat(cliente.Fields.Keys);
                    string text = string.Join(" ", names.Select(n => Text(FieldValue(cliente, n)))).ToUpperInvariant();
                    if (!pattern.IsMatch(text))
                        continue;
                    if (soloPadri && Convert.ToInt64(FieldValue(cliente, "LinkedCard") ?? 0L) != 0)
                        continue;
                    results.Add((T)cliente.Copy());
                }
                return new ContractSearchResponseResult<T>
                {
                    httpResult = true,
                    ContractSearchResponse = new ContractSearchResponse<T> { Results = results }
                };
            }
        }

        // The card of a contract: its columns by name, OnServer = the service id, the fidelities with their ids.
        public Card MakeCard(ClienteContract contract)
        {
            Card card = new Card();
            foreach (PropertyInfo property in typeof(Card).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || property.GetIndexParameters().Length > 0)
                    continue;
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (contract.Fields.TryGetValue(property.Name, out object value) && value != null && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)))
                    property.SetValue(card, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                else if (type == typeof(string) && property.GetValue(card) == null)
                    property.SetValue(card, "");
            }
            card.NumCard = contract.NumCard;
            card.CardID = contract.CardID ?? "";
            card.OnServer = contract.Id;
            card.Fidelities = contract.Fidelities.Select(f => new CardFidelity
            {
                NumCard = contract.NumCard,
                CodFidelity = f.CodFidelity,
                Attivo = f.Attivo,
                Predefinita = f.Predefinita,
                Canale = f.Canale,
                ID_Cluster = f.ID_Cluster,
                DataAssociazioneCliente = f.DataAssociazioneCliente,
                DataBlocco = f.DataBlocco,
                NegozioBlocco = f.NegozioBlocco,
                OnServer = f.Id
            }).ToList();
            return card;
        }

        // Stores a copy of the contract in place of the stored one (keeping its ids) or as a new customer.
        private static ClienteContract Store(ClienteContract contract, ClienteContract stored)
        {
            ClienteContract copy = contract.Copy();
            copy.Id = stored != null ? stored.Id : ++lastClienteId;
            foreach (FidelityContract fidelity in copy.Fidelities)
            {
                FidelityContract previous = stored?.Fidelities.FirstOrDefault(f => f.CodFidelity == fidelity.CodFidelity);
                fidelity.Id = previous != null ? previous.Id : ++lastFidelityId;
                fidelity.NumCard = copy.NumCard;
            }
            if (stored != null)
                clienti.Remove(stored);
            clienti.Add(copy);
            return copy.Copy();
        }

        private static ContractResult<T> Validate<T>(ClienteContract contract)
        {
            if (contract == null)
                return Failure<T>("Cliente mancante");
            if (contract.NumCard <= 0)
                return Failure<T>("Numero card non valido");
            return null;
        }

        private static ContractResult<T> Ok<T>(T contract)
        {
            return new ContractResult<T> { httpResult = true, contract = contract };
        }

        private static ContractResult<T> Failure<T>(string message)
        {
            ContractResult<T> result = new ContractResult<T> { httpResult = false };
            result.ValidationResults.Add(new ContractValidationResult { Message = message });
            return result;
        }

        private static object FieldValue(ClienteContract cliente, string name)
        {
            if (name.Equals("NumCard", StringComparison.OrdinalIgnoreCase))
                return cliente.NumCard;
            if (name.Equals("CardID", StringComparison.OrdinalIgnoreCase))
                return cliente.CardID;
            return cliente.Fields.TryGetValue(name, out object value) ? value : null;
        }

        private static string Text(object value)
        {
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";
        }

        private static object Get(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? row[column] : null;
        }
    }
}
