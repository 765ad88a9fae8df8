/*
 * Web Forms page class whose Page_Load does nothing, so it adds no server-side behaviour.
 */
using System;

namespace RoomMate.Web
{
    public class _500 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
