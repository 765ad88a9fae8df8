/*
 * Finds every item matching a filter in a folder, collecting ids page by page, then binds the
 * appointments among them with the requested properties in one call.
 */
namespace CalteRo
{
    using System.Collections.Generic;
    using System.Linq;

    using ExchangeWebServicesAbstractions;

    using Microsoft.Exchange.WebServices.Data;

    public static class AppointmentSearcher
    {
        public static IEnumerable<AppointmentBase> Search(ExchangeBaseService service, FolderId folderId, SearchFilter searchFilter, PropertySet propertySet)
        {
            var view = new ItemView(100) { PropertySet = PropertySet.IdOnly };
            var result = new List<ItemBase>();
            FindItemsResultsBase<ItemBase> currentResults;
            do
            {
                // Offset follows the ids already collected and the loop ends once that count
                // reaches the server's TotalCount; 230 matches are read in pages starting at 0,
                // 100 and 200.
                view.Offset = result.Count;
                currentResults = service.FindItems(folderId, searchFilter, view);
                result.AddRange(currentResults);
            }
            while (result.Count < currentResults.TotalCount);
            // Found items that are not appointments are dropped before binding.
            return AppointmentBinder.BindAll(service, result.OfType<AppointmentBase>(), propertySet);
        }
    }
}
