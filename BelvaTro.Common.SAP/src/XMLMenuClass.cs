/*
 * Classes for XmlSerializer that describe a menu layout. An Application root holds Menus, whose
 * action element has a type attribute and a list of Menu elements; each Menu can nest its own
 * Menus. The serializer ignores the bool and enum properties and writes them through int shadow
 * properties instead. The constructors create the child objects, so a new instance always
 * serializes with its nested elements present.
 */
namespace BelvaTro.Common.SAP
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Menu Object
    /// </summary>
    [XmlRootAttribute("Application")]
    public class MenuObj
    {
        [XmlElement("Menus")]
        public Menus Menus { get; set; }

        public MenuObj()
        {
            this.Menus = new Menus();
        }
    }

    public class Menus
    {
        [XmlElement("action")]
        public ActionMenu action { get; set; }

        public Menus()
        {
            this.action = new ActionMenu();
        }
    }

    public class ActionMenu
    {
        [XmlAttribute("type")]
        public string type { get; set; }

        [XmlElement("Menu")]
        public List<Menu> Menu { get; set; }

        public ActionMenu()
        {
            this.Menu = new List<Menu>();

        }
    }

    public class Menu
    {
        [XmlIgnore()]
        public bool Checked { get; set; }

        /// <summary>
        /// Convert.ToBoolean treats any nonzero value as true, so an attribute of 2 reads as true
        /// and is written back as 1.
        /// </summary>
        [XmlAttribute("Checked")]
        public int CheckedInt
        {
            get
            {
                return Checked ? 1 : 0;
            }

            set
            {
                Checked = System.Convert.ToBoolean(value);
            }
        }

        [XmlIgnore()]
        public bool Enabled { get; set; }

        [XmlAttribute("Enabled")]
        public int EnabledInt
        {
            get
            {
                return Enabled ? 1 : 0;
            }

            set
            {
                Enabled = System.Convert.ToBoolean(value);
            }
        }

        [XmlAttribute("FatherUID")]
        public string FatherUID { get; set; }

        [XmlAttribute("String")]
        public string Str { get; set; }

        [XmlIgnore]
        public SAPbouiCOM.BoMenuType Type { get; set; }

        /// <summary>
        /// Casts any integer to BoMenuType without a range check and writes the numeric value back
        /// unchanged.
        /// </summary>
        [XmlAttribute("Type")]
        public int TypeInt
        {
            get
            {
                return (int)Type;
            }

            set
            {
                Type = (SAPbouiCOM.BoMenuType)value;
            }
        }

        [XmlAttribute("UniqueID")]
        public string UniqueID { get; set; }

        [XmlAttribute("Position")]
        public int Position { get; set; }

        [XmlAttribute("Image")]
        public string Image { get; set; }

        [XmlElement("Menus")]
        public Menus Menus { get; set; }

        public Menu()
        {
            this.Menus = new Menus();
        }
    }
}
