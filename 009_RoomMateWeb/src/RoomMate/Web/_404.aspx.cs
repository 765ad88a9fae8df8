/*
 * Web Forms page class with an empty load handler and no server-side logic.
 */
using System;

namespace RoomMate.Web
{
    public class _404 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
