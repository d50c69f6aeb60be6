// Stand-in for SAP Business One UI API (SAPbouiCOM): the client's menu tree. A menu UID is unique in the
// whole tree; Item(uid) and Exists look through the collection and all its submenus.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    public class MenuCreationParams
    {
        public string UniqueID { get; set; } = "";
        public string String { get; set; } = "";
        public BoMenuType Type { get; set; } = BoMenuType.mt_STRING;
        public int Position { get; set; } = -1;
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
        public string Image { get; set; } = "";
    }

    public class MenuItem
    {
        internal MenuItem(Menus root, MenuCreationParams p)
        {
            UID = p.UniqueID;
            String = p.String;
            Type = p.Type;
            Enabled = p.Enabled;
            Checked = p.Checked;
            Image = p.Image;
            SubMenus = new Menus(root);
        }

        public string UID { get; private set; }
        public string String { get; set; }
        public BoMenuType Type { get; private set; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
        public string Image { get; set; }
        public Menus SubMenus { get; private set; }
    }

    public class Menus
    {
        private readonly List<MenuItem> items = new List<MenuItem>();
        private readonly Menus root;

        internal Menus(Menus root)
        {
            this.root = root ?? this;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public MenuItem Item(object Index)
        {
            if (Index is string)
            {
                MenuItem found = Find((string)Index);
                if (found == null)
                {
                    throw new COMException("Menu - Not found [66000-67] " + Index);
                }
                return found;
            }
            int i = Convert.ToInt32(Index);
            if (i < 0 || i >= items.Count)
            {
                throw new COMException("Menu - Invalid index [66000-67] " + i);
            }
            return items[i];
        }

        public bool Exists(string UniqueID)
        {
            return Find(UniqueID) != null;
        }

        public MenuItem Add(string UniqueID, string String, BoMenuType Type, int Position)
        {
            return AddEx(new MenuCreationParams { UniqueID = UniqueID, String = String, Type = Type, Position = Position });
        }

        public MenuItem AddEx(MenuCreationParams oParams)
        {
            if (string.IsNullOrEmpty(oParams.UniqueID) || root.Exists(oParams.UniqueID))
            {
                throw new COMException("Menu - Already exists [66000-68] " + oParams.UniqueID);
            }
            var item = new MenuItem(root, oParams);
            int position = oParams.Position < 0 || oParams.Position > items.Count ? items.Count : oParams.Position;
            // The item is only inserted into this in-memory list; unlike the SAP Business One
            // client, no entry appears in any menu on screen, so nothing here can be clicked or
            // raise a menu event.
            items.Insert(position, item);
            return item;
        }

        public void RemoveEx(string UniqueID)
        {
            if (!Remove(UniqueID))
            {
                throw new COMException("Menu - Not found [66000-67] " + UniqueID);
            }
        }

        private bool Remove(string uid)
        {
            if (items.RemoveAll(m => m.UID == uid) > 0)
            {
                return true;
            }
            foreach (MenuItem item in items)
            {
                if (item.SubMenus.Remove(uid))
                {
                    return true;
                }
            }
            return false;
        }

        private MenuItem Find(string uid)
        {
            foreach (MenuItem item in items)
            {
                if (item.UID == uid)
                {
                    return item;
                }
                MenuItem found = item.SubMenus.Find(uid);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
