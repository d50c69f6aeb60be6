// Stand-in for the TelnoVex R1Engine gateway client: the contracts the customer service exchanges.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoVex.R1Engine.BL.Contracts
{
    public class ClienteContract
    {
        public int Id { get; set; }
        public long NumCard { get; set; }
        public string CardID { get; set; }
        public List<FidelityContract> Fidelities { get; set; } = new List<FidelityContract>();
        // The other columns of the customer's card, by column name.
        public Dictionary<string, object> Fields { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ClienteContract Copy()
        {
            ClienteContract copy = (ClienteContract)MemberwiseClone();
            copy.Fidelities = Fidelities.Select(f => f.Copy()).ToList();
            copy.Fields = new Dictionary<string, object>(Fields, StringComparer.OrdinalIgnoreCase);
            return copy;
        }
    }

    public class FidelityContract
    {
        public int Id { get; set; }
        public long NumCard { get; set; }
        public string CodFidelity { get; set; }
        public string Attivo { get; set; }
        public string Predefinita { get; set; }
        public string Canale { get; set; }
        public int ID_Cluster { get; set; }
        public DateTime? DataAssociazioneCliente { get; set; }
        public DateTime? DataBlocco { get; set; }
        public string NegozioBlocco { get; set; }

        internal FidelityContract Copy()
        {
            return (FidelityContract)MemberwiseClone();
        }
    }

    public class ContractValidationResult
    {
        public string Message { get; set; }
    }

    public class ContractResult<T>
    {
        public bool httpResult { get; set; }
        public T contract { get; set; }
        public List<ContractValidationResult> ValidationResults { get; set; } = new List<ContractValidationResult>();
    }

    public class ContractSearchResponse<T>
    {
        public List<T> Results { get; set; } = new List<T>();
    }

    public class ContractSearchResponseResult<T>
    {
        public bool httpResult { get; set; }
        public ContractSearchResponse<T> ContractSearchResponse { get; set; }
    }
}
