/*
 * Renders an EntityTable as a table with class itemlist, wrapped in a div that carries the
 * caller's attributes. Each column supplies its own header HTML. Each item then becomes a row with
 * an alternating class, and every column adds one cell built from that column's tooltip, optional
 * image and formatted value.
 */
using System.Linq;
using System.Text;
using System.Web.Routing;
using Microsoft.Web.Mvc;
using SyreTor;

namespace System.Web.Mvc.Html
{
    public static class EntityTableExtensions
    {
        public static MvcHtmlString EntityTable<TEntity>(this HtmlHelper html, EntityTable<TEntity> list)
        {
            // The empty anonymous object puts no attributes on the wrapping div.
            return EntityTable(html, list, new { });
        }

        public static MvcHtmlString EntityTable<TEntity>(this HtmlHelper html, EntityTable<TEntity> list, object htmlAttributes)
        {
            // table
            TagBuilder tableDiv = new TagBuilder("div");
            tableDiv.MergeAttributes(new RouteValueDictionary(htmlAttributes));

            // html table
            TagBuilder table = new TagBuilder("table");

            table.MergeAttribute("class", "itemlist");

            var columns = list.GetColumns();

            string headerColumns = String.Join("",
                columns.Select<EntityTableColumn<TEntity>, string>(col => col.GetColumnHeaderHtml()).ToArray());


            string tableHeader = string.Format("<thead><tr>{0}</tr></thead>", headerColumns);
            TagBuilder tableBody = new TagBuilder("tbody");

            StringBuilder body = new StringBuilder();
            int rownum = 0;
            foreach (var item in list)
            {
                // rownum is incremented before the test, so the first row (1) gets "listitem_even"
                // and the second (2) gets "listitem_odd".
                body.AppendLine("<tr " + string.Format("class=\"{0}\"", ((rownum += 1) % 2 == 0 ? "listitem_odd" : "listitem_even")) + ">");
                foreach (var col in columns)
                {
                    
                    // The tooltip is attribute-encoded and left out when empty. The value
                    // formatter's output goes into the cell as given, so it may contain markup.
                    string tooltip = col.ToolTipFormatter(html, item);

                    string tooltipAttribute = String.IsNullOrEmpty(tooltip) ? "" : string.Format(" title=\"{0}\"", html.AttributeEncode(tooltip));

                    var img = col.ImageProvider(item);
                    var placement = col.ImagePlacement();

                    // With Left placement the image comes before the value and has no style. With
                    // any other placement it comes after the value and floats right with a margin.
                    // In both cases a non-breaking space follows the image.
                    var options = placement == ImagePlacement.Left ? new object() : new { style = "margin-right :15px;float: right;" };
                    string imgHtml = String.IsNullOrEmpty(img) ? "" : html.Image(AppHelper.ImageUrl(img), options) + "&nbsp;";

                    string noWrapClass = "entTableCell" + (col.NoWrap ? " nobr" : "");

                    if(placement == ImagePlacement.Left){
                        body.AppendLine(String.Format("<td{0}><span class=\"{1}\">{2}{3}</span></td>",
                        tooltipAttribute, noWrapClass, imgHtml, col.ValueFormatter(html, item)));
                    }else{
                        body.AppendLine(String.Format("<td{0}><span class=\"{1}\">{2}{3}</span></td>",
                       tooltipAttribute, noWrapClass, col.ValueFormatter(html, item), imgHtml));
                    }
                    
                }
                body.Append("</tr>");
            }

            tableBody.InnerHtml = body.ToString();
            // Concatenating tableBody calls its ToString, which renders the whole tbody element
            // around the rows.
            table.InnerHtml = tableHeader + tableBody;
            tableDiv.InnerHtml = table.ToString();
            return MvcHtmlString.Create(tableDiv.ToString());
        }
    }
}
