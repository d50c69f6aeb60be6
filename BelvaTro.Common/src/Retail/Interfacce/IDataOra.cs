/*
 * Contract for reading and setting a date and time as a DateTime.
 */
using System;

namespace BelvaTro.Common.Retail.Interfacce
{
    public interface IDataOra
    {
        DateTime GetDataOra();
        void SetDataOra(DateTime dataora);
    }
}
