/*
 * Declares the BPAddressType enum with two address kinds: Fatturazione is fixed at 0 and Consegna
 * at 1, so stored numbers keep their meaning.
 */
namespace BelvaTro.BusinessLayer
{
  using BelvaTro.Common.Business;
  using BelvaTro.BusinessObjects;
  using Microsoft.Practices.EnterpriseLibrary.Data;
  using System.Data.SqlClient; //Serve per la sqldatareader
  using System.Data.Common;
  using System.Data.SqlTypes;

  using BelvaTro.Common;
  using BelvaTro.Common.Data;
  using BelvaTro.Common.Logging;
  
  public enum BPAddressType
  {
    Fatturazione = 0,
    Consegna = 1
  }
}
