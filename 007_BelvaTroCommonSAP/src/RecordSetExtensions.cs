using System.Runtime.InteropServices;

namespace BelvaTro.Common.SAP
{
/// <summary>
/// These extensions fully release COM wrappers; after a call the object cannot be used.
/// </summary>
public static class RecordSetExtensions
{
    public static void Dispose(this SAPbobsCOM.Recordset oRecordSet)
    {
        if (oRecordSet != null)
        {
            Marshal.ReleaseComObject(oRecordSet);
            // This clears only the local parameter; the caller's variable still points to the
            // released wrapper.
            oRecordSet = null;
            System.GC.Collect();


        }
    }

    /// <summary>
    /// Applies to every object. Passing an object that is not a COM object makes ReleaseComObject
    /// throw an ArgumentException.
    /// </summary>
    public static void Dispose(this object obj)
    {
        if (obj != null)
        {
            System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);

            obj = null;
            System.GC.Collect();

        }
    }

}
}
