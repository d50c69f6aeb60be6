/*
 * Reads a custom configuration section into a list of company connection settings. Create finds
 * the CompanyItem elements under the section, copies eight attributes from each into a new
 * CompanyItem, and appends it to the collection of a CompanyItemSettings. That settings object is
 * returned as object, for the caller to cast. CompanyItem only holds string properties, and
 * CompanyItemCollection is a typed wrapper over CollectionBase.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Configuration;
using System.Collections;



namespace BelvaTro.Common.SAP.Configuration
{
    public class CompanyConfigurator : IConfigurationSectionHandler
    {

        public CompanyConfigurator()
		{
		}
        #region IConfigurationSectionHandler Members
        /// <summary>
        /// The parent and configContext arguments are ignored, so nothing is merged from an outer
        /// configuration level. Returns null when section is null, and returns a settings object
        /// with an empty collection when no CompanyItem elements match.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            Object cfg = null;
            if (section == null) return cfg;
            cfg = new CompanyItemSettings();
            // The path is relative to the section node, so only CompanyItem elements under a
            // CompanyItems child of the section are read. They are added in document order.
            XmlNodeList nodes = section.SelectNodes("CompanyItems/CompanyItem");
            for (int i = 0; i <= nodes.Count - 1; i++)
            {
                XmlNode node = nodes.Item(i);
                CompanyItem item = new CompanyItem();
                // Each of the eight attributes must be present, because the indexer yields null
                // for a missing one and the InnerText access then throws, ending the whole section
                // read.
                item.CompanyDb = node.Attributes["CompanyDb"].InnerText;
                item.UserName = node.Attributes["UserName"].InnerText;
                item.Password = node.Attributes["Password"].InnerText;
                item.DbUserName = node.Attributes["DbUserName"].InnerText;
                item.DbPassword = node.Attributes["DbPassword"].InnerText;
                item.Server = node.Attributes["Server"].InnerText;
                item.LicenseServer = node.Attributes["LicenseServer"].InnerText;
                item.DbServerType = node.Attributes["DbServerType"].InnerText;
                ((CompanyItemSettings)cfg).CompanyItems.Add(item);
            }
            return cfg;
        }
        #endregion
    }
    public class CompanyItem
    {
        protected string dbusername;
        protected string dbpassword;
        protected string server;
        protected string companydb;
        protected string username;
        protected string password;
        protected string licenseserver;
        protected string dbservertype;

        public CompanyItem()
        {
        }
        /// <summary>
        /// The XmlAttribute markers matter to XmlSerializer; Create ignores them and sets these
        /// properties by hand.
        /// </summary>
        [XmlAttribute()]
        public string DbUserName
        {
            get { return dbusername; }
            set { dbusername = value; }
        }
        [XmlAttribute()]
        public string DbPassword
        {
            get { return dbpassword; }
            set { dbpassword = value; }
        }
        [XmlAttribute()]
        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        [XmlAttribute()]
        public string LicenseServer
        {
            get { return licenseserver; }
            set { licenseserver = value; }
        }
        [XmlAttribute()]
        public string CompanyDb
        {
            get { return companydb; }
            set { companydb = value; }
        }
        [XmlAttribute()]
        public string UserName
        {
            get { return username; }
            set { username = value; }
        }
        [XmlAttribute()]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        [XmlAttribute()]
        public string DbServerType
        {
            get { return dbservertype; }
            set { dbservertype = value; }
        }
    }
    /// <summary>
    /// Duplicates are allowed. CompanyItem does not override Equals, so IndexOf, Contains and
    /// Remove match by reference, not by field values.
    /// </summary>
    public class CompanyItemCollection : CollectionBase
    {
        public CompanyItemCollection()
        {
        }
        public CompanyItem this[int index]
        {
            get { return (CompanyItem)List[index]; }
            set { List[index] = value; }
        }
        public int Add(CompanyItem obj)
        {
            return List.Add(obj);
        }
        public int IndexOf(CompanyItem obj)
        {
            return List.IndexOf(obj);
        }
        public void Insert(int index, CompanyItem obj)
        {
            List.Insert(index, obj);
        }
        public void Remove(CompanyItem obj)
        {
            List.Remove(obj);
        }
        public bool Contains(CompanyItem obj)
        {
            return List.Contains(obj);
        }
    }
    public class CompanyItemSettings
    {
        protected CompanyItemCollection companyItems;

        /// <summary>
        /// Creates the collection lazily on first read, so the getter returns a collection even
        /// after the setter was given null.
        /// </summary>
        public CompanyItemCollection CompanyItems
        {
            get
            {
                if (companyItems == null)
                    companyItems = new CompanyItemCollection();
                return this.companyItems;
            }
            set { companyItems = value; }
        }
    }
}
