/*
 * Holds a count Qta and an amount Importo, both zero until set.
 */
namespace BelvaTro.BusinessObjects
{
    public class BuoniPastoObj
    {
        public int Qta { get; set; }

        public decimal Importo { get; set; }
    }
}
