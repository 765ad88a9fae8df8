using System.Collections.Generic;
using System.Web.Mvc;

namespace SyreTor.Helpers
{
    /// <summary>Builds the tree menu of a tab with the builder registered for that tab.</summary>
    public class TreeMenuBuilder<TTab>
    {
        private readonly Dictionary<TTab, AbstractTreeMenuBuilder> _builders = new Dictionary<TTab, AbstractTreeMenuBuilder>();

        protected void AddTreeMenuBuilder(TTab tab, AbstractTreeMenuBuilder builder)
        {
            // Registering a tab again replaces its earlier builder instead of throwing.
            _builders[tab] = builder;
        }

        /// <summary>The tab's menu with the item of <paramref name="treeLocation"/> selected; null for a tab without a menu.</summary>
        public TopMenu CreateTreeMenu(TTab tab, string treeLocation)
        {
            // A null location reaches builders as an empty string, so CreateTreeMenu
            // implementations never get null.
            return _builders.TryGetValue(tab, out var builder) ? builder.CreateTreeMenu(treeLocation ?? string.Empty) : null;
        }
    }

    /// <summary>Builds the tree menu of one tab.</summary>
    public abstract class AbstractTreeMenuBuilder
    {
        public abstract TopMenu CreateTreeMenu(string treeLocation);

        /// <summary>The item when <paramref name="condition"/> holds, else null, which the menu skips.</summary>
        protected static MenuItem<TController> and<TController>(bool condition, MenuItem<TController> item) where TController : IController
        {
            return condition ? item : null;
        }
    }
}
