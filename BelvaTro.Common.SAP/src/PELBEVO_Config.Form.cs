/*
 * Builds the configuration form through SBO.Forms as part of PELBEVO_Config. If a form of the same
 * type is already open, it is brought forward instead of creating a second one. Otherwise a new
 * form is made with two edit fields, each bound to a user data source of the same name, and an OK
 * button.
 */
namespace BelvaTro.Common.SAP
{
    public partial class PELBEVO_Config
    {
        /// <summary>
        /// Apre la form di configurazione (chiave, valore, ok); se è già aperta la porta in primo piano.
        /// </summary>
        private void createForm()
        {
            // The UniqueID set below is fixed, so this scan by TypeEx stops a second AddEx with
            // the same ID from being attempted.
            for (int i = 0; i < SBO.Forms.Count; i++)
            {
                if (SBO.Forms.Item(i).TypeEx == "PELBEVO_Config")
                {
                    SBO.Forms.Item(i).Select();
                    return;
                }
            }
            SAPbouiCOM.FormCreationParams parametri = new SAPbouiCOM.FormCreationParams();
            parametri.UniqueID = "PELBEVO_Config";
            parametri.FormType = "PELBEVO_Config";
            SAPbouiCOM.Form oForm = SBO.Forms.AddEx(parametri);
            oForm.Title = "Configurazione";
            // The data sources must exist before the edit fields bind to them. The key is short
            // text of up to 100 characters, and the value is long text.
            oForm.DataSources.UserDataSources.Add("chiave", SAPbouiCOM.BoDataType.dt_SHORT_TEXT, 100);
            oForm.DataSources.UserDataSources.Add("valore", SAPbouiCOM.BoDataType.dt_LONG_TEXT);
            // Fields stack 20 pixels apart starting at 10, so the key sits at 10 and the value at
            // 30. After the loop top is 50, which puts the OK button at 60.
            int top = 10;
            foreach (string campo in new[] { "chiave", "valore" })
            {
                // The item ID equals the data source name, and binding with an empty table name
                // ties each edit field to that user data source.
                SAPbouiCOM.Item oItem = oForm.Items.Add(campo, SAPbouiCOM.BoFormItemTypes.it_EDIT);
                oItem.Left = 100;
                oItem.Top = top;
                oItem.Width = 180;
                ((SAPbouiCOM.EditText)oItem.Specific).DataBind.SetBound(true, "", campo);
                top += 20;
            }
            SAPbouiCOM.Item ok = oForm.Items.Add("ok", SAPbouiCOM.BoFormItemTypes.it_BUTTON);
            ok.Left = 10;
            ok.Top = top + 10;
            ((SAPbouiCOM.Button)ok.Specific).Caption = "OK";
            // Focus goes to the key field, and the form is shown only after all items exist.
            oForm.ActiveItem = "chiave";
            oForm.Visible = true;
        }
    }
}
