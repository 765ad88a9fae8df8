using System.Collections;
using System.Collections.Generic;
using System.Web.Mvc;

namespace SyreTor.Helpers
{
    /// <summary>The tree menu of one tab: its menus, each with its items.</summary>
    public class TopMenu : IEnumerable<Menu>
    {
        /// <summary>
        /// IEnumerable plus Add lets a TopMenu be filled with a collection initializer, as
        /// TreeMenuBuilder does.
        /// </summary>
        private readonly List<Menu> _menus = new List<Menu>();

        public TopMenu(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; set; }

        /// <summary>
        /// A read-only view over the list; menus are added only through Add.
        /// </summary>
        public IReadOnlyList<Menu> Menus => _menus;

        /// <summary>Adds a menu; a null menu (one left out by a condition) is skipped.</summary>
        public void Add(Menu menu)
        {
            if (menu != null)
                _menus.Add(menu);
        }

        public IEnumerator<Menu> GetEnumerator() => _menus.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A group of menu items under a caption.</summary>
    public class Menu : IEnumerable<MenuItem>
    {
        private readonly List<MenuItem> _items = new List<MenuItem>();

        public Menu(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; set; }

        public IReadOnlyList<MenuItem> Items => _items;

        /// <summary>Adds an item; a null item (one left out by a condition, see <c>and</c>) is skipped.</summary>
        public void Add(MenuItem item)
        {
            if (item != null)
                _items.Add(item);
        }

        public IEnumerator<MenuItem> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class MenuItem
    {
        public string Caption { get; set; }

        /// <summary>Whether this item is the page shown (the tree location the action set).</summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Each item builds its own URL; the generic subclass keeps the controller type for its
        /// ActionInfo.
        /// </summary>
        public abstract string GetUrl(UrlHelper url);
    }

    /// <summary>A menu item that leads to an action of <typeparamref name="TController"/>.</summary>
    public class MenuItem<TController> : MenuItem where TController : IController
    {
        public ActionInfo<TController> Action { get; set; }

        public override string GetUrl(UrlHelper url) => Action.GetUrl(url);
    }
}
