/*
 * Contract for requesting the X and Z reports, taking and returning nothing.
 */
namespace BelvaTro.Common.Retail.Interfacce
{
    public interface IGiornaleFondo
    {
        void RapportoX();

        void RapportoZ();
    }
}
