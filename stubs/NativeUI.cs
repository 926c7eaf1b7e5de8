// Stand-in for the NativeUI menu library, with only the members the script calls. Each frame the open
// menu acts on the key held (Up/Down, Left/Right, Enter, Back) and draws itself as text lines into
// GTA.UI.Screen.
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;

namespace NativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);
    public delegate void ListChangedEvent(UIMenu sender, UIMenuListItem listItem, int newIndex);
    public delegate void CheckboxChangeEvent(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool Checked);
    public delegate void IndexChangedEvent(UIMenu sender, int newIndex);
    public delegate void MenuCloseEvent(UIMenu sender);

    public class UIMenuItem
    {
        public UIMenuItem(string text, string description)
        {
            Text = text;
            Description = description;
        }

        public string Text { get; set; }
        public string Description { get; set; }

        public override string ToString() { return Text; }
    }

    public class UIMenuListItem : UIMenuItem
    {
        internal readonly List<object> Items;

        public UIMenuListItem(string text, List<dynamic> items, int index, string description) : base(text, description)
        {
            Items = items;
            Index = index;
        }

        public int Index { get; set; }

        public override string ToString() { return Text + " < " + Items[Index] + " >"; }
    }

    public class UIMenuCheckboxItem : UIMenuItem
    {
        /// <summary>
        /// Holds no checked state, and OnCheckboxChange is never raised in this stub, unlike
        /// NativeUI, where activating a checkbox flips it and raises that event.
        /// </summary>
        public UIMenuCheckboxItem(string text, string description) : base(text, description) { }
    }

    public class UIMenu
    {
        readonly string title, subtitle;
        readonly List<UIMenuItem> items = new List<UIMenuItem>();
        int selected;

        public UIMenu(string title, string subtitle)
        {
            this.title = title;
            this.subtitle = subtitle;
        }

        public bool Visible { get; set; }

        public event ItemSelectEvent OnItemSelect;
        public event ListChangedEvent OnListChange;
        public event CheckboxChangeEvent OnCheckboxChange;
        public event IndexChangedEvent OnIndexChange;
        public event MenuCloseEvent OnMenuClose;

        public void AddItem(UIMenuItem item) { items.Add(item); }

        public void RefreshIndex() { selected = 0; }

        /// <summary>
        /// Reads only the one held key through Game.IsKeyPressed and draws plain text lines, unlike
        /// NativeUI, which reads game controls and draws sprites.
        /// </summary>
        internal void Process()
        {
            bool up = Game.IsKeyPressed(Keys.Up), left = Game.IsKeyPressed(Keys.Left);
            if (up || Game.IsKeyPressed(Keys.Down))
            {
                selected = (selected + (up ? items.Count - 1 : 1)) % items.Count;
                if (OnIndexChange != null) OnIndexChange(this, selected);
            }
            var list = items[selected] as UIMenuListItem;
            if (list != null && (left || Game.IsKeyPressed(Keys.Right)))
            {
                list.Index = (list.Index + (left ? list.Items.Count - 1 : 1)) % list.Items.Count;
                if (OnListChange != null) OnListChange(this, list, list.Index);
            }
            if (Game.IsKeyPressed(Keys.Enter) && OnItemSelect != null) OnItemSelect(this, items[selected], selected);
            if (Game.IsKeyPressed(Keys.Back))
            {
                Visible = false;
                if (OnMenuClose != null) OnMenuClose(this);
            }
            if (!Visible) return;
            UI.Screen.Add(title);
            UI.Screen.Add(subtitle);
            for (int i = 0; i < items.Count; i++)
                UI.Screen.Add((i == selected ? "> " : "  ") + items[i]);
            UI.Screen.Add(items[selected].Description);
        }
    }

    public class MenuPool
    {
        readonly List<UIMenu> menus = new List<UIMenu>();

        public void Add(UIMenu menu) { menus.Add(menu); }

        public List<UIMenu> ToList() { return new List<UIMenu>(menus); }

        public bool IsAnyMenuOpen() { return menus.Exists(m => m.Visible); }

        public void CloseAllMenus()
        {
            foreach (var menu in menus) menu.Visible = false;
        }

        public void ProcessMenus()
        {
            foreach (var menu in ToList())
                if (menu.Visible) menu.Process();
        }
    }
}
