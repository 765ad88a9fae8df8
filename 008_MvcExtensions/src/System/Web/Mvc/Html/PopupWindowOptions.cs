using System.Collections.Generic;
using System.Linq;

namespace System.Web.Mvc.Html
{
    /// <summary>
    /// Used for creating new popup windows from javascript
    /// </summary>
    public class PopupWindowOptions
    {
        /// <summary>
        /// Internal name of the popup window
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Width of the popup window in pixel.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height of the popup window in pixels.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// top of the popup window in pixels
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// left of the popup window in pixels
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Enable scrollbars of the popup window
        /// </summary>
        public bool Scrollbars { get; set; }

        /// <summary>
        /// Enable resizability of the popup window
        /// </summary>
        public bool Resizable { get; set; }

        /// <summary>
        /// Enable status bar of the popup window
        /// </summary>
        public bool StatusBar { get; set; }

        /// <summary>
        /// Creates a new PopupWindowOptions object
        /// </summary>
        /// <param name="name">Name of the popup window</param>
        public PopupWindowOptions WithName(string name)
        {
            // Returns a copy and leaves this instance unchanged, so one options object can serve
            // as a template. Every property must be listed here, or copies fall back to its
            // default.
            return new PopupWindowOptions() { Name = name, Width = Width, Height = Height, Top = Top, Left = Left, Scrollbars = Scrollbars, Resizable = Resizable, StatusBar = StatusBar };
        }

        /// <summary>
        /// Same copy rule as WithName. With no argument, scrollbars are turned on.
        /// </summary>
        public PopupWindowOptions WithScrollbars(bool with = true)
        {
            return new PopupWindowOptions() { Name = Name, Width = Width, Height = Height, Top = Top, Left = Left, Scrollbars = with, Resizable = Resizable, StatusBar = StatusBar };
        }

        /// <summary>
        /// Builds the feature string for window.open. Example: Width=400, Height=300,
        /// Resizable=false gives "width=400,height=300,resizable=no,directories=no,menubar=no".
        /// Name is not part of the string.
        /// </summary>
        public string ToJavaScriptParameters()
        {
            List<string> settingValues = new List<string>();

            // Zero counts as unset for width, height, top and left and is left out, so the
            // browser's default applies.
            if (Width != default(int))
                settingValues.Add(string.Format("{0}={1}", "width", Width));

            if (Height != default(int))
                settingValues.Add(string.Format("{0}={1}", "height", Height));

            if (Top != default(int))
                settingValues.Add(string.Format("{0}={1}", "top", Top));

            if (Left != default(int))
                settingValues.Add(string.Format("{0}={1}", "left", Left));

            if (Scrollbars)
                settingValues.Add(string.Format("{0}={1}", "scrollbars", "yes"));

            if (StatusBar)
                settingValues.Add(string.Format("{0}={1}", "status", "yes"));

            // Resizable is always written, as yes or no. Scrollbars and status appear only when
            // true.
            if (!Resizable)
                settingValues.Add(string.Format("{0}={1}", "resizable", "no"));
            else
                settingValues.Add(string.Format("{0}={1}", "resizable", "yes"));

            // Directories and menubar are always "no". No property controls them.
            settingValues.Add(string.Format("{0}={1}", "directories", "no"));
            settingValues.Add(string.Format("{0}={1}", "menubar", "no"));

            return string.Join(",", settingValues.ToArray());
        }
    }
}
