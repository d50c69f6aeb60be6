/*
 * Shows validation errors on a DevExpress error provider by matching each error's property name,
 * ignoring case, against control names across a whole control tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelvaTro.Common.Gui;
using BelvaTro.Common.Business;

namespace BelvaTro.Common.Gui
{
    public class GuiUtils
    {
        public static void BindErrors(List<ValidationError> errors, Control.ControlCollection controls, DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider errorProvider)
        {
            foreach (ValidationError error in errors)
            {
                // Errors with a blank or whitespace-only property name are skipped, since they
                // cannot match a control.
                if (!error.PropertyName.Trim().Equals(""))
                {
                    BindError(error, controls, errorProvider);
                }
            }
        }
        public static void BindError(ValidationError error, Control.ControlCollection controls, DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider errorProvider)
        {
            foreach (Control c in controls)
            {
                // Every matching control gets the error, not only the first one; a matched
                // control's own children are not searched.
                if (c.Name.ToLower().Equals(error.PropertyName.ToLower()))
                {
                    errorProvider.SetError(c, error.ErrorDescription);
                }
                else
                {
                    // Containers that do not match are searched recursively, so nested controls
                    // are also reached.
                    if (c.Controls != null && c.Controls.Count > 0)
                    {
                        BindError(error, c.Controls, errorProvider);
                    }
                }
            }
        }
    }
}
