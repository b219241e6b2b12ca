// Stand-in for LemonUI.SHVDN3, which the NuGet registry here doesn't serve: a pool and a menu with
// only the members DriveSafe uses. A visible menu is drawn as one printed line each frame, and takes
// the game's frontend controls pressed in that frame.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;

namespace LemonUI
{
    public class ObjectPool
    {
        private readonly List<Menus.NativeMenu> menus = new List<Menus.NativeMenu>();

        public void Add(Menus.NativeMenu menu) => menus.Add(menu);

        // Called by the script once a frame.
        public void Process() => menus.ForEach(menu => menu.Process());
    }
}

namespace LemonUI.Menus
{
    public class NativeItem
    {
        public string Title { get; }

        public NativeItem(string title)
        {
            Title = title;
        }
    }

    public class ItemActivatedArgs : EventArgs
    {
        public NativeItem Item { get; }

        public ItemActivatedArgs(NativeItem item)
        {
            Item = item;
        }
    }

    public class NativeMenu
    {
        private readonly string title, subtitle;
        private readonly List<NativeItem> items = new List<NativeItem>();
        private int selectedIndex;

        public bool Visible { get; set; }
        public event EventHandler<ItemActivatedArgs> ItemActivated;

        public NativeMenu(string title, string subtitle)
        {
            this.title = title;
            this.subtitle = subtitle;
        }

        public void Add(NativeItem item) => items.Add(item);

        internal void Process()
        {
            if (!Visible) return;
            if (Game.PressedControls.Contains(Control.FrontendUp)) selectedIndex = (selectedIndex + items.Count - 1) % items.Count;
            if (Game.PressedControls.Contains(Control.FrontendDown)) selectedIndex = (selectedIndex + 1) % items.Count;
            // The selected item stands in brackets.
            Console.WriteLine($"{title} / {subtitle}: " + string.Join("  ", items.Select((item, index) => index == selectedIndex ? $"[{item.Title}]" : item.Title)));
            if (Game.PressedControls.Contains(Control.FrontendAccept)) ItemActivated?.Invoke(this, new ItemActivatedArgs(items[selectedIndex]));
        }
    }
}
