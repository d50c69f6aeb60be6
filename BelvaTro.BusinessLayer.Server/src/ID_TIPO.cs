namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Una vendita (ID di PELBEVO_VEN_T) entrata in un documento SAP e il tipo delle sue righe riportate
    /// (TipRiga: 'V' vendita, 'R' reso).
    /// </summary>
    public class ID_TIPO
    {
        public ID_TIPO(int id, string tipo)
        {
            ID = id;
            TIPO = tipo;
        }

        public int ID { get; set; }

        public string TIPO { get; set; }
    }
}
