// Stand-in for the NativeUI menu library, not the real one: a small menu system written from
// the mod's calls. Making a menu visible raises its OnMenuOpen. ProcessMenus reads the game's
// frontend controls for the visible menu (up/down select, left/right change a list item and
// raise OnListChange, accept selects or opens the bound submenu, back returns to the parent or
// closes) and draws it through the game's text drawing.
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Native;

namespace NativeUI
{
    public delegate void MenuOpenEvent(UIMenu sender);

    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);

    public delegate void ListChangedEvent(UIMenu sender, UIMenuListItem listItem, int newIndex);

    public class MenuPool
    {
        private readonly List<UIMenu> _menus = new List<UIMenu>();

        public void Add(UIMenu menu) => _menus.Add(menu);

        /// <summary>Adds an item to the parent that opens the new submenu.</summary>
        public UIMenu AddSubMenu(UIMenu parent, string text)
        {
            var item    = new UIMenuItem(text, string.Empty);
            var subMenu = new UIMenu(parent.Title, text) { ParentMenu = parent };
            parent.AddItem(item);
            parent.Children[item] = subMenu;
            Add(subMenu);
            return subMenu;
        }

        public void ProcessMenus()
        {
            // Only menus open at the start take input, so a submenu opened by this press does
            // not see the same press again.
            foreach (var menu in _menus.Where(m => m.Visible).ToList())
                if (menu.Visible) menu.ProcessControls();
            foreach (var menu in _menus.Where(m => m.Visible))
                menu.Draw();
        }

        public void CloseAllMenus()
        {
            foreach (var menu in _menus) menu.Visible = false;
        }

        public bool IsAnyMenuOpen() => _menus.Any(m => m.Visible);
    }

    public class UIMenu
    {
        private readonly List<UIMenuItem> _items = new List<UIMenuItem>();
        private bool _visible;
        private int  _selected;

        internal readonly Dictionary<UIMenuItem, UIMenu> Children = new Dictionary<UIMenuItem, UIMenu>();
        internal UIMenu ParentMenu { get; set; }

        public UIMenu(string title, string subtitle)
        {
            Title    = title;
            Subtitle = subtitle;
        }

        internal string Title    { get; }
        internal string Subtitle { get; }
        public int      Size     => _items.Count;

        public event MenuOpenEvent   OnMenuOpen;
        public event ItemSelectEvent OnItemSelect;
        public event ListChangedEvent OnListChange;

        /// <summary>Opening a menu selects its first item and raises OnMenuOpen.</summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;
                _visible = value;
                if (!value) return;
                _selected = 0;
                OnMenuOpen?.Invoke(this);
            }
        }

        /// <summary>
        /// Accepted and ignored here; in NativeUI the offset widens the drawn menu.
        /// </summary>
        public void SetMenuWidthOffset(int widthOffset) { }

        public void AddItem(UIMenuItem item) => _items.Add(item);

        public void Clear()
        {
            _items.Clear();
            _selected = 0;
        }

        public void GoBack()
        {
            Visible = false;
            if (ParentMenu != null) ParentMenu.Visible = true;
        }

        internal void ProcessControls()
        {
            if (Game.IsControlJustPressed(Control.FrontendCancel)) { GoBack(); return; }
            if (_items.Count == 0) return;
            _selected = System.Math.Min(_selected, _items.Count - 1);
            var item  = _items[_selected];
            var list  = item as UIMenuListItem;

            if (Game.IsControlJustPressed(Control.FrontendUp))
                _selected = (_selected + _items.Count - 1) % _items.Count;
            else if (Game.IsControlJustPressed(Control.FrontendDown))
                _selected = (_selected + 1) % _items.Count;
            else if (list != null && Game.IsControlJustPressed(Control.FrontendLeft))
            {
                list.Index = (list.Index + list.Items.Count - 1) % list.Items.Count;
                OnListChange?.Invoke(this, list, list.Index);
            }
            else if (list != null && Game.IsControlJustPressed(Control.FrontendRight))
            {
                list.Index = (list.Index + 1) % list.Items.Count;
                OnListChange?.Invoke(this, list, list.Index);
            }
            else if (Game.IsControlJustPressed(Control.FrontendAccept) && item.Enabled)
            {
                if (Children.TryGetValue(item, out var subMenu))
                {
                    Visible         = false;
                    subMenu.Visible = true;
                }
                else
                {
                    OnItemSelect?.Invoke(this, item, _selected);
                }
            }
        }

        /// <summary>
        /// Draws the title, subtitle, items and description as plain text lines down the left edge,
        /// starting at 0.05 and spaced 0.03 apart. NativeUI instead draws a banner, background
        /// rectangles and sprites.
        /// </summary>
        internal void Draw()
        {
            float y = 0.05f;
            DrawText(Title, ref y);
            DrawText(Subtitle, ref y);
            for (int i = 0; i < _items.Count; i++)
            {
                var item    = _items[i];
                string line = (i == _selected ? "> " : "  ") + item.Text;
                if (item is UIMenuListItem list) line += $" < {list.Items[list.Index]} >";
                if (item.RightBadge != UIMenuItem.BadgeStyle.None) line += $" [{item.RightBadge}]";
                if (!item.Enabled) line += " (disabled)";
                DrawText(line, ref y);
            }
            if (_selected < _items.Count && !string.IsNullOrEmpty(_items[_selected].Description))
                DrawText(_items[_selected].Description, ref y);
        }

        private static void DrawText(string text, ref float y)
        {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, 0.02f, y);
            y += 0.03f;
        }
    }

    public class UIMenuItem
    {
        public enum BadgeStyle { None, Tick }

        public UIMenuItem(string text, string description)
        {
            Text        = text;
            Description = description;
        }

        public string     Text        { get; }
        public string     Description { get; set; }
        public bool       Enabled     { get; set; } = true;
        internal BadgeStyle RightBadge { get; private set; }

        public void SetRightBadge(BadgeStyle badge) => RightBadge = badge;
    }

    public class UIMenuListItem : UIMenuItem
    {
        public UIMenuListItem(string text, List<object> items, int index) : base(text, string.Empty)
        {
            Items = items;
            Index = index;
        }

        internal List<object> Items { get; }
        public int Index { get; set; }
    }
}
