/*
 * Describes a table of entities for views: a subclass supplies the columns, and enumerating the
 * table yields the wrapped entities unchanged. Each column holds a header and formatter delegates.
 * Their defaults give an empty cell, no tooltip, no image and left image placement, so a column
 * sets only the parts it uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace SyreTor
{
    public abstract class EntityTable<TEntity> : IEnumerable<TEntity>
    {
        private readonly IEnumerable<TEntity> _entities;

        protected EntityTable(IEnumerable<TEntity> entities)
        {
            _entities = entities;
        }

        public abstract IList<EntityTableColumn<TEntity>> GetColumns();

        public IEnumerator<TEntity> GetEnumerator()
        {
            return _entities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class EntityTableColumn<TEntity>
    {
        public string Header { get; set; }
        public bool NoWrap { get; set; }
        public Func<HtmlHelper, TEntity, string> ValueFormatter { get; set; } = (html, item) => "";
        public Func<HtmlHelper, TEntity, string> ToolTipFormatter { get; set; } = (html, item) => null;
        public Func<TEntity, string> ImageProvider { get; set; } = item => null;
        public Func<System.Web.Mvc.ImagePlacement> ImagePlacement { get; set; } = () => System.Web.Mvc.ImagePlacement.Left;

        public string GetColumnHeaderHtml()
        {
            // The header is HTML-encoded, so "<b>" shows as text. A null header leaves the cell
            // empty.
            return "<th>" + HttpUtility.HtmlEncode(Header) + "</th>";
        }
    }
}
