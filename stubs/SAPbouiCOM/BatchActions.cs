// Stand-in for SAP Business One UI API (SAPbouiCOM): LoadBatchActions — the client's XML of forms (.srf:
// Application/forms/action/form with datasources and items) and of menus (Application/Menus/action/Menu).
using System;
using System.Xml;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    internal static class BatchActions
    {
        // Returns the last form added.
        public static Form Load(Application app, string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            Form last = null;
            // Only form actions of type add are read here; form actions of type update or remove,
            // which the real client also applies, are skipped without any error.
            foreach (XmlElement form in doc.SelectNodes("/Application/forms/action[@type='add']/form"))
            {
                last = AddForm(app, form);
            }
            foreach (XmlElement action in doc.SelectNodes("/Application/Menus/action"))
            {
                LoadMenus(app.Menus, action, null);
            }
            return last;
        }

        private static string Attr(XmlElement e, string name, string empty = "")
        {
            foreach (XmlAttribute a in e.Attributes)
            {
                if (string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return a.Value;
                }
            }
            return empty;
        }

        private static int Number(XmlElement e, string name, int empty)
        {
            int n;
            return int.TryParse(Attr(e, name), out n) ? n : empty;
        }

        private static Form AddForm(Application app, XmlElement e)
        {
            string formType = Attr(e, "FormType", Attr(e, "appformnumber"));
            Form form = app.Forms.Create(Attr(e, "uid"), formType);
            form.Title = Attr(e, "title");
            form.Left = Number(e, "left", form.Left);
            form.Top = Number(e, "top", form.Top);
            form.Width = Number(e, "width", form.Width);
            form.Height = Number(e, "height", form.Height);
            form.Visible = Attr(e, "visible", "1") != "0";
            form.DefButton = Attr(e, "default_button");
            form.BorderStyle = (BoFormTypes)Number(e, "BorderStyle", 0);
            foreach (XmlElement ds in e.SelectNodes("datasources/userdatasources/action[@type='add']/datasource"))
            {
                form.DataSources.UserDataSources.Add(Attr(ds, "uid"), (BoDataType)Number(ds, "type", (int)BoDataType.dt_SHORT_TEXT), Number(ds, "size", 0));
            }
            foreach (XmlElement dt in e.SelectNodes("datasources/DataTables/DataTable"))
            {
                DataTable table = form.DataSources.DataTables.Add(Attr(dt, "Uid"));
                foreach (XmlElement col in dt.SelectNodes("Columns/Column"))
                {
                    table.Columns.Add(Attr(col, "Uid"), (BoFieldsType)Number(col, "Type", (int)BoFieldsType.ft_AlphaNumeric), Number(col, "MaxLength", 0));
                }
            }
            foreach (XmlElement ie in e.SelectNodes("items/action[@type='add']/item"))
            {
                AddItem(form, ie);
            }
            return form;
        }

        private static void AddItem(Form form, XmlElement e)
        {
            Item item = form.Items.Add(Attr(e, "uid"), (BoFormItemTypes)Number(e, "type", (int)BoFormItemTypes.it_STATIC));
            item.Left = Number(e, "left", item.Left);
            item.Top = Number(e, "top", item.Top);
            item.Width = Number(e, "width", item.Width);
            item.Height = Number(e, "height", item.Height);
            item.Visible = Attr(e, "visible", "1") != "0";
            item.Enabled = Attr(e, "enabled", "1") != "0";
            item.LinkTo = Attr(e, "linkto");
            item.Description = Attr(e, "description");
            var specific = e.SelectSingleNode("specific") as XmlElement;
            if (specific == null)
            {
                return;
            }
            string caption = Attr(specific, "caption");
            if (item.Specific is Button) ((Button)item.Specific).Caption = caption;
            if (item.Specific is StaticText) ((StaticText)item.Specific).Caption = caption;
            if (item.Specific is PictureBox) ((PictureBox)item.Specific).Picture = Attr(specific, "picture");
            if (item.Specific is LinkedButton) ((LinkedButton)item.Specific).LinkedObjectType = Attr(specific, "linkedObject");
            if (item.Specific is ComboBox)
            {
                foreach (XmlElement vv in specific.SelectNodes("ValidValues/action[@type='add']/ValidValue"))
                {
                    ((ComboBox)item.Specific).ValidValues.Add(Attr(vv, "value"), Attr(vv, "description"));
                }
            }
            var bind = (e.SelectSingleNode("specific/databind") ?? e.SelectSingleNode("databind")) as XmlElement;
            if (bind != null && item.Specific is EditText)
            {
                ((EditText)item.Specific).DataBind.SetBound(Attr(bind, "databound") == "1", Attr(bind, "table"), Attr(bind, "alias"));
            }
        }

        private static void LoadMenus(Menus root, XmlElement action, string fatherUid)
        {
            string type = Attr(action, "type");
            foreach (XmlElement m in action.SelectNodes("Menu"))
            {
                string uid = Attr(m, "UniqueID");
                if (type == "remove")
                {
                    root.RemoveEx(uid);
                    continue;
                }
                if (type != "add")
                {
                    continue;
                }
                string father = Attr(m, "FatherUID");
                if (father == "")
                {
                    father = fatherUid ?? "";
                }
                Menus target = father == "" ? root : root.Item(father).SubMenus;
                target.AddEx(new MenuCreationParams
                {
                    UniqueID = uid,
                    String = Attr(m, "String"),
                    Type = (BoMenuType)Number(m, "Type", (int)BoMenuType.mt_STRING),
                    Position = Number(m, "Position", -1),
                    Enabled = Attr(m, "Enabled", "1") != "0",
                    Checked = Attr(m, "Checked", "0") == "1",
                    Image = Attr(m, "Image")
                });
                foreach (XmlElement sub in m.SelectNodes("Menus/action"))
                {
                    LoadMenus(root, sub, uid);
                }
            }
        }
    }
}
