/*
 * Serializable entity that holds a dictionary of Fascia bands keyed by string, created empty in
 * the constructor. Each Fascia keeps three private decimals, Da, A and Bonus, that start at zero.
 */
using System;
using System.Collections.Generic;

namespace BelvaTro.BusinessObjects
{
    [Serializable]
    public class Fidelity : Common.Business.EntityBase
    {
        #region sottoclasse consumo

        private Dictionary<string, Fascia> regola;
        public Fidelity()
        {
            regola = new Dictionary<string, Fascia>();
        }
        public class Fascia
        {
            private decimal Da;
            private decimal A;
            private decimal Bonus;
            public Fascia()
            {
                Da = 0;
                A = 0;
                Bonus = 0;
            }
        }
        #endregion
    }
}
