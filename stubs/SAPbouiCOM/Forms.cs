// Stand-in for SAP Business One UI API (SAPbouiCOM): the open forms of the client, their items and the
// items' specific objects (edit texts bound to user data sources, buttons, static texts, combo boxes...).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    public class FormCreationParams
    {
        public string UniqueID { get; set; } = "";
        public string FormType { get; set; } = "";
        public BoFormTypes BorderStyle { get; set; } = BoFormTypes.ft_Fixed;
        public string XmlData { get; set; } = "";
    }

    public class Forms
    {
        private readonly List<Form> forms = new List<Form>();
        private readonly Application application;
        private int generated;

        internal Forms(Application application)
        {
            this.application = application;
        }

        public int Count
        {
            get { lock (forms) return forms.Count; }
        }

        public Form ActiveForm { get; internal set; }

        public Form Item(object Index)
        {
            Form form;
            lock (forms)
            {
                if (Index is string)
                {
                    form = Find((string)Index);
                }
                else
                {
                    int i = Convert.ToInt32(Index);
                    form = i >= 0 && i < forms.Count ? forms[i] : null;
                }
            }
            if (form == null)
            {
                throw new COMException("Form - Not found [66000-9] " + Index);
            }
            return form;
        }

        public Form GetForm(object Type, int Count)
        {
            lock (forms)
            {
                Form form = forms.Find(f => f.TypeEx == Convert.ToString(Type) && f.TypeCount == Count);
                if (form == null)
                {
                    throw new COMException("Form - Not found [66000-9] " + Type + " " + Count);
                }
                return form;
            }
        }

        public Form Add(string FormType, BoFormTypes BorderStyle = BoFormTypes.ft_Fixed, int Count = -1)
        {
            return AddEx(new FormCreationParams { UniqueID = FormType, FormType = FormType, BorderStyle = BorderStyle });
        }

        public Form AddEx(FormCreationParams FormCreationPackage)
        {
            if (!string.IsNullOrEmpty(FormCreationPackage.XmlData))
            {
                return BatchActions.Load(application, FormCreationPackage.XmlData);
            }
            Form form = Create(FormCreationPackage.UniqueID, FormCreationPackage.FormType);
            form.BorderStyle = FormCreationPackage.BorderStyle;
            return form;
        }

        internal Form Find(string uid)
        {
            lock (forms)
            {
                return forms.Find(f => f.UniqueID == uid);
            }
        }

        internal Form Create(string uid, string formType)
        {
            lock (forms)
            {
                if (string.IsNullOrEmpty(uid))
                {
                    uid = "F_" + (++generated);
                }
                if (Find(uid) != null)
                {
                    throw new COMException("Form - Already exists [66000-11] " + uid);
                }
                int count = 1;
                while (forms.Exists(f => f.TypeEx == formType && f.TypeCount == count))
                {
                    count++;
                }
                var form = new Form(application, uid, formType ?? "", count);
                forms.Add(form);
                ActiveForm = form;
                return form;
            }
        }

        internal void Remove(Form form)
        {
            lock (forms)
            {
                forms.Remove(form);
                if (ActiveForm == form)
                {
                    ActiveForm = forms.Count > 0 ? forms[forms.Count - 1] : null;
                }
            }
        }
    }

    public class Form
    {
        internal readonly Application Application;
        private int freezeCount;

        internal Form(Application application, string uid, string typeEx, int typeCount)
        {
            Application = application;
            UniqueID = uid;
            TypeEx = typeEx;
            TypeCount = typeCount;
            Items = new Items(this);
            DataSources = new FormDataSources();
        }

        public string UniqueID { get; private set; }
        public string TypeEx { get; private set; }
        public int TypeCount { get; private set; }
        public string Title { get; set; } = "";
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; } = 300;
        public int Height { get; set; } = 200;
        public bool Visible { get; set; }
        public BoFormMode Mode { get; set; } = BoFormMode.fm_OK_MODE;
        public BoFormTypes BorderStyle { get; set; }
        public string DefButton { get; set; } = "";
        public string ActiveItem { get; set; } = "";
        public Items Items { get; private set; }
        public FormDataSources DataSources { get; private set; }

        public bool Frozen
        {
            get { return freezeCount > 0; }
        }

        public bool Closed { get; private set; }

        public void Freeze(bool newVal)
        {
            freezeCount = newVal ? freezeCount + 1 : Math.Max(0, freezeCount - 1);
        }

        public void Select()
        {
            if (Closed)
            {
                throw new COMException("Form - Invalid Form [66000-9] " + UniqueID);
            }
            Application.Forms.ActiveForm = this;
        }

        // The form leaves the client; handlers then get et_FORM_CLOSE after the action.
        public void Close()
        {
            if (Closed)
            {
                throw new COMException("Form - Invalid Form [66000-9] " + UniqueID);
            }
            Closed = true;
            Visible = false;
            Application.Forms.Remove(this);
            Application.RaiseFormEvent(this, "", BoEventTypes.et_FORM_CLOSE, false);
        }
    }

    public class Items
    {
        private readonly List<Item> items = new List<Item>();
        private readonly Form form;

        internal Items(Form form)
        {
            this.form = form;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public Item Add(string UniqueID, BoFormItemTypes Type)
        {
            if (items.Exists(i => i.UniqueID == UniqueID))
            {
                throw new COMException("Item - Already exists [66000-32] " + UniqueID);
            }
            var item = new Item(form, UniqueID, Type);
            items.Add(item);
            return item;
        }

        public Item Item(object Index)
        {
            Item item;
            if (Index is string)
            {
                item = items.Find(i => i.UniqueID == (string)Index);
            }
            else
            {
                int n = Convert.ToInt32(Index);
                item = n >= 0 && n < items.Count ? items[n] : null;
            }
            if (item == null)
            {
                throw new COMException("Item - Invalid item [66000-32] " + Index);
            }
            return item;
        }
    }

    public class Item
    {
        private readonly Form form;

        internal Item(Form form, string uid, BoFormItemTypes type)
        {
            this.form = form;
            UniqueID = uid;
            Type = type;
            switch (type)
            {
                case BoFormItemTypes.it_BUTTON: Specific = new Button(); break;
                case BoFormItemTypes.it_STATIC: Specific = new StaticText(); break;
                case BoFormItemTypes.it_EDIT:
                case BoFormItemTypes.it_EXTEDIT: Specific = new EditText(form); break;
                case BoFormItemTypes.it_COMBO_BOX: Specific = new ComboBox(); break;
                case BoFormItemTypes.it_LINKED_BUTTON: Specific = new LinkedButton(); break;
                case BoFormItemTypes.it_PICTURE: Specific = new PictureBox(); break;
                case BoFormItemTypes.it_MATRIX: Specific = new Matrix(); break;
            }
        }

        public string UniqueID { get; private set; }
        public BoFormItemTypes Type { get; private set; }
        public object Specific { get; private set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; } = 80;
        public int Height { get; set; } = 14;
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string LinkTo { get; set; } = "";
        public string Description { get; set; } = "";

        // The user clicks the item: et_CLICK, and for buttons et_ITEM_PRESSED, before and after the action.
        public void Click(BoCellClickType ClickType = BoCellClickType.ct_Regular)
        {
            Application app = form.Application;
            if (app.RaiseFormEvent(form, UniqueID, BoEventTypes.et_CLICK, true))
            {
                app.RaiseFormEvent(form, UniqueID, BoEventTypes.et_CLICK, false);
                if ((Type == BoFormItemTypes.it_BUTTON || Type == BoFormItemTypes.it_LINKED_BUTTON)
                    && app.RaiseFormEvent(form, UniqueID, BoEventTypes.et_ITEM_PRESSED, true))
                {
                    app.RaiseFormEvent(form, UniqueID, BoEventTypes.et_ITEM_PRESSED, false);
                }
            }
        }
    }

    public class Button
    {
        public string Caption { get; set; } = "";
    }

    public class StaticText
    {
        public string Caption { get; set; } = "";
    }

    public class PictureBox
    {
        public string Picture { get; set; } = "";
    }

    public class LinkedButton
    {
        public BoLinkedObject LinkedObject { get; set; }
        public string LinkedObjectType { get; set; } = "";
    }

    // The stand-in matrix has no columns, so loading from its data sources shows no rows.
    public class Matrix
    {
        public int RowCount { get; private set; }

        public void LoadFromDataSource()
        {
            RowCount = 0;
        }
    }

    public class DataBind
    {
        public bool DataBound { get; private set; }
        public string TableName { get; private set; } = "";
        public string Alias { get; private set; } = "";

        public void SetBound(bool Bound, string TableName = "", string Alias = "")
        {
            DataBound = Bound;
            this.TableName = TableName ?? "";
            this.Alias = Alias ?? "";
        }
    }

    // Bound to a user data source (no table name), the edit text shows and changes that data source's value.
    public class EditText
    {
        private readonly Form form;
        private string value = "";

        internal EditText(Form form)
        {
            this.form = form;
            DataBind = new DataBind();
        }

        public DataBind DataBind { get; private set; }

        /// <summary>
        /// An edit text bound with a table name keeps its own separate value in this stub, whereas
        /// the real edit text reads and writes the bound table field.
        /// </summary>
        public string Value
        {
            get { return Bound != null ? Bound.ValueEx : value; }
            set
            {
                if (Bound != null)
                {
                    Bound.ValueEx = value;
                }
                else
                {
                    this.value = value ?? "";
                }
            }
        }

        /// <summary>
        /// String always returns the same text as Value in this stub; in the real EditText, String
        /// is the text as displayed (for example a formatted date or number), while Value is the
        /// stored form.
        /// </summary>
        public string String
        {
            get { return Value; }
            set { Value = value; }
        }

        private UserDataSource Bound
        {
            get { return DataBind.DataBound && DataBind.TableName == "" ? form.DataSources.UserDataSources.Item(DataBind.Alias) : null; }
        }
    }

    public enum BoSearchKey
    {
        psk_Index = 0,
        psk_ByValue = 1,
        psk_ByDescription = 2
    }

    public class ValidValue
    {
        internal ValidValue(string value, string description)
        {
            Value = value;
            Description = description;
        }

        public string Value { get; private set; }
        public string Description { get; private set; }
    }

    public class ValidValues
    {
        private readonly List<ValidValue> values = new List<ValidValue>();

        public int Count
        {
            get { return values.Count; }
        }

        public ValidValue Add(string Value, string Description)
        {
            var v = new ValidValue(Value, Description);
            values.Add(v);
            return v;
        }

        public ValidValue Item(object Index)
        {
            ValidValue v = Index is string ? values.Find(x => x.Value == (string)Index) : values[Convert.ToInt32(Index)];
            if (v == null)
            {
                throw new COMException("ValidValues - Value not found [66000-48] " + Index);
            }
            return v;
        }
    }

    public class ComboBox
    {
        internal ComboBox()
        {
            ValidValues = new ValidValues();
        }

        public ValidValues ValidValues { get; private set; }
        public ValidValue Selected { get; private set; }

        public string Value
        {
            get { return Selected != null ? Selected.Value : ""; }
        }

        public void Select(object Index, BoSearchKey SearchKey = BoSearchKey.psk_ByValue)
        {
            for (int i = 0; i < ValidValues.Count; i++)
            {
                ValidValue v = ValidValues.Item(i);
                if ((SearchKey == BoSearchKey.psk_Index && Convert.ToInt32(Index) == i)
                    || (SearchKey == BoSearchKey.psk_ByValue && v.Value == Convert.ToString(Index))
                    || (SearchKey == BoSearchKey.psk_ByDescription && v.Description == Convert.ToString(Index)))
                {
                    Selected = v;
                    return;
                }
            }
            throw new COMException("ComboBox - Value not found [66000-48] " + Index);
        }
    }
}
