using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace SyreTor.ViewData
{
    /// <summary>
    /// A table of entities (rendered by <c>Html.EntityTable</c>): a name column, with an image and inactive entities
    /// marked, and a column of the buttons of the actions added for each entity.
    /// </summary>
    public class ActionableEntityTable<TEntity> : EntityTable<TEntity>
    {
        /// <summary>
        /// A list, not a dictionary, so added order is kept and the same action may be added twice.
        /// </summary>
        private readonly List<KeyValuePair<Func<TEntity, ActionViewModel>, Func<TEntity, bool>>> _actions =
            new List<KeyValuePair<Func<TEntity, ActionViewModel>, Func<TEntity, bool>>>();

        public ActionableEntityTable(IEnumerable<TEntity> entities) : base(entities)
        {
        }

        /// <summary>
        /// Convert.ToString turns a null entity into an empty name, not an exception.
        /// </summary>
        public Func<TEntity, string> NameFormatter { get; set; } = entity => Convert.ToString(entity);

        public Func<TEntity, string> ImagePathProvider { get; set; } = entity => null;

        public ImagePlacement ImagePlacement { get; set; } = ImagePlacement.Left;

        public Func<TEntity, bool> IsActivePredicate { get; set; } = entity => true;

        /// <summary>Adds a button to each entity for which <paramref name="condition"/> holds (each entity when it is null).</summary>
        public void AddAction(Func<TEntity, ActionViewModel> action, Func<TEntity, bool> condition = null)
        {
            // A null condition shows the button for every entity.
            _actions.Add(new KeyValuePair<Func<TEntity, ActionViewModel>, Func<TEntity, bool>>(action, condition ?? (entity => true)));
        }

        /// <summary>The buttons of <paramref name="entity"/>, in the order their actions were added.</summary>
        public IEnumerable<ActionViewModel> GetActions(TEntity entity)
        {
            // The condition is checked before the button is built. An action returning null adds
            // no button.
            return _actions.Where(action => action.Value(entity)).Select(action => action.Key(entity)).Where(action => action != null);
        }

        public override IList<EntityTableColumn<TEntity>> GetColumns()
        {
            var columns = new List<EntityTableColumn<TEntity>>
            {
                new EntityTableColumn<TEntity>
                {
                    Header = "Name",
                    ValueFormatter = (html, entity) =>
                    {
                        // The formatter's result is written as markup, so the name is encoded
                        // before the span is added around it.
                        var name = HttpUtility.HtmlEncode(NameFormatter(entity));
                        return IsActivePredicate(entity) ? name : "<span class=\"inactive\">" + name + "</span>";
                    },
                    ImageProvider = ImagePathProvider,
                    ImagePlacement = () => ImagePlacement
                }
            };

            // The button column exists only once an action is added. An entity whose conditions
            // all fail gets an empty cell.
            if (_actions.Count > 0)
            {
                columns.Add(new EntityTableColumn<TEntity>
                {
                    Header = string.Empty,
                    NoWrap = true,
                    ValueFormatter = (html, entity) =>
                    {
                        // URLs are built from the request of the view being rendered.
                        var url = new UrlHelper(html.ViewContext.RequestContext);
                        return string.Join(" ", GetActions(entity).Select(action => action.Render(url).ToHtmlString()));
                    }
                });
            }

            return columns;
        }
    }
}
