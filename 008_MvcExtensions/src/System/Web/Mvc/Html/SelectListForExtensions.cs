/*
 * Builds a SelectList for a model property chosen by expression. Enum properties get one item per
 * enum value, labelled through LocalizedLabelAttribute and the Localizer; any other property must
 * carry a SelectListProviderAttribute, which creates the list.
 */
using System.Linq;
using System.Linq.Expressions;
using SyreTor.Localization;
using SyreTor.Reflection;

namespace System.Web.Mvc.Html
{
    public static class SelectListForExtensions
    {
        public static SelectList SelectListFor<TModel, TProperty>(this HtmlHelper<TModel> htmlHelper,
                                                                 Expression<Func<TModel, TProperty>> expression)
        {

            var propInfo = ReflectionHelper.GetProperty(expression);
            // A nullable enum property is not IsEnum, so it takes the attribute path.
            if (propInfo.PropertyType.IsEnum)
                return SelectListForEnum<TProperty>();
            var selectListProvider = (SelectListProviderAttribute)propInfo.GetCustomAttributes(typeof(SelectListProviderAttribute), false).SingleOrDefault();
            // A property with neither an enum type nor the attribute throws
            // InvalidOperationException.
            if (selectListProvider == null)
                throw new InvalidOperationException("Expected property to be decorated with a SelectListProviderAttribute");
            return selectListProvider.CreateSelectList();
        }

        /// <summary>
        /// Each item pairs the member name with a label: the localized LocalizedLabel text when the
        /// member has that attribute, otherwise the name itself.
        /// </summary>
        private static SelectList SelectListForEnum<TEnum>()
        {
            var enumType = typeof(TEnum);
            var listItems =
                Enum.GetValues(enumType)
                    .Cast<TEnum>()
                    .ToSelectList(enumValue => enumValue.ToString(), enumValue =>
                                  {
                                      // GetMember by the value's name finds the enum field whose
                                      // attributes hold the label.
                                      var attributes = enumType.GetMember(enumValue.ToString());
                                      var localizedLabelAttribute = (LocalizedLabelAttribute)attributes[0].GetCustomAttributes(typeof(LocalizedLabelAttribute), false).SingleOrDefault();
                                      return localizedLabelAttribute == null ? enumValue.ToString() : Localizer.Localize(localizedLabelAttribute.Label);
                                  });
            return listItems;
        }
    }
}
