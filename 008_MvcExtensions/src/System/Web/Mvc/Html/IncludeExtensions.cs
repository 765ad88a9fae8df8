/*
 * Tracks resource URLs for each request. Each ResourceTracker reuses the list stored in
 * HttpContext.Items under "__resources", or creates and stores that list, so every tracker built
 * in one request shares the same list.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace System.Web.Mvc.Html
{
    public static class IncludeExtensions
    {
        internal class ResourceTracker
        {
            private const string resourceKey = "__resources";

            private readonly List<string> _resources;

            public ResourceTracker( HttpContextBase context )
            {
                _resources = (List<string>)context.Items[resourceKey];

                if ( _resources == null )
                {
                    _resources = new List<string>();
                    context.Items[resourceKey] = _resources;
                }
            }

            public void Add( string url )
            {
                // URLs are lowercased on both Add and Contains, which makes lookups
                // case-insensitive, and Add does not skip duplicates.
                url = url.ToLower();
                _resources.Add( url );   
            }
            
            public bool Contains( string url )
            {
                url = url.ToLower();
                return _resources.Contains( url );
            }
        }
    }
}
