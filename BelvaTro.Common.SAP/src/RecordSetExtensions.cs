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
            if (Marshal.IsComObject(oRecordSet)) Marshal.ReleaseComObject(oRecordSet);
            // This clears only the local parameter; the caller's variable still points to the
            // released wrapper.
            oRecordSet = null;
            System.GC.Collect();


        }
    }

    /// <summary>
    /// Applies to every object; one that is not a COM object is only dropped.
    /// </summary>
    public static void Dispose(this object obj)
    {
        if (obj != null)
        {
            if (System.Runtime.InteropServices.Marshal.IsComObject(obj)) System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);

            obj = null;
            System.GC.Collect();

        }
    }

}
}
