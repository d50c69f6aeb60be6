// Stand-in for DevExpress XtraEditors and Utils.Win: the calculator popup parts and the error provider that 006 uses.
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevExpress.Utils.Win
{
    public interface IPopupControl
    {
        Form PopupWindow { get; }
    }
}

namespace DevExpress.XtraEditors
{
    public enum CalcButtonType
    {
        Subtraction,
        Addition,
        Multiplication,
        Division,
        Invert,
        StandardMode,
        V1Mode,
        Advanced,
        BigMemory,
        PlusMinus,
        LastResult,
        Decimal,
        SignInversion,
        OK,
        Cancel
    }

    public class CalculatorButton : Control
    {
        public CalcButtonType ButtonType { get; set; }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public class DXErrorProvider
    {
        private readonly Dictionary<Control, string> errors = new Dictionary<Control, string>();

        // An empty description clears the control's error, as in the real provider.
        public void SetError(Control control, string errorDescription)
        {
            if (string.IsNullOrEmpty(errorDescription))
                errors.Remove(control);
            else
                errors[control] = errorDescription;
        }

        public string GetError(Control control)
        {
            return errors.TryGetValue(control, out string error) ? error : "";
        }
    }
}
