/*
 * Choice of placing an image on the left or the right.
 */
using System;
using System.Web.Mvc;
using System.Web.Routing;

namespace System.Web.Mvc
{
    #region #Enum ImagePlacement

    public enum ImagePlacement
    {
        Left,
        Right
    }

    #endregion
}
