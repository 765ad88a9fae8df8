/*
 * Serializable screen kinds. Mobile is 0, so it, not Unknown, is the default value.
 */
using System;
using System.Web.Mvc;
using SyreTor.Localization;

namespace SyreTor.Models
{
    [Serializable]
    public enum DisplayScreenType
    {
        Mobile,
        Room,
        Area,
        Reception,
        Unknown
    }
}
