/*
 * Contract for a fiscal component that supplies a Windows Forms UserControl.
 */
using System.Windows.Forms;

namespace BelvaTro.Common.Retail
{
    public interface IFiscalUserControl
    {
        UserControl getUserControl();
    }
}
