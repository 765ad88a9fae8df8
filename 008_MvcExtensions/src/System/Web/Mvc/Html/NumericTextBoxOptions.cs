namespace System.Web.Mvc.Html
{
}
