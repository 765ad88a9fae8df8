using System;
using System.Collections.Generic;
using System.Linq;

namespace RoomMate.Web.Helpers
{
    /// <summary>A list shown in pages of <see cref="PageSize"/> items; pages are numbered from 1, and there is always at least one.</summary>
    public class PagedList<T>
    {
        private readonly List<T> _items;

        public PagedList(IEnumerable<T> items, int pageSize)
        {
            // A null source counts as empty. The items are copied once, so later changes to the
            // source do not shift the pages.
            _items = (items ?? Enumerable.Empty<T>()).ToList();
            PageSize = pageSize;
        }

        public int PageSize { get; }

        /// <summary>
        /// Ceiling division: 25 items at page size 10 give (25 + 9) / 10 = 3 pages, and 0 items
        /// still give 1 page. PageSize must be above zero.
        /// </summary>
        public int NumberOfPages => Math.Max(1, (_items.Count + PageSize - 1) / PageSize);

        /// <summary>The items of page <paramref name="pageNumber"/>; a number out of range gives the nearest page.</summary>
        public IList<T> GetPage(int pageNumber)
        {
            // Clamped into 1..NumberOfPages: page 0 or -3 gives page 1, and page 9 of 3 gives page
            // 3. An empty list gives an empty page 1.
            var page = Math.Min(Math.Max(pageNumber, 1), NumberOfPages);
            return _items.Skip((page - 1) * PageSize).Take(PageSize).ToList();
        }
    }
}
