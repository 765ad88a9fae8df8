/*
 * Renders a single HtmlHelper expression straight to the response. ExecuteResult builds a
 * standalone HtmlHelper over a fresh view context, then compiles and invokes the expression, and
 * writes whatever object it returns to the response output. The nested View and ViewDataContainer
 * exist only to satisfy the ViewContext and HtmlHelper constructors.
 */
using System;
using System.Linq.Expressions;
using System.Web.Mvc;

namespace SyreTor.ActionResults
{
    public class HtmlHelperActionResult : ActionResult
    {
        private readonly Expression<Func<HtmlHelper, object>> _html;

        public HtmlHelperActionResult( Expression<Func<HtmlHelper, object>> html )
        {
            _html = html;
        }

        #region Overrides of ActionResult

        public override void ExecuteResult( ControllerContext context )
        {
            HtmlHelper htmlHelper = CreateHtmlHelper( context );
            // The expression is compiled on every execution, and its result goes through
            // TextWriter.Write(object), so a null result writes nothing.
            object testResult = _html.Compile().Invoke( htmlHelper );
            context.HttpContext.Response.Output.Write( testResult );
        }

        #endregion

        private static HtmlHelper CreateHtmlHelper( ControllerContext context )
        {
            var view = new View();
            var viewData = new ViewDataDictionary();
            var tempData = new TempDataDictionary();
            // Empty view data and temp data mean helpers see no model or state from the calling
            // controller, and the view context writes to the same response output.
            var viewContext = new ViewContext( context, view, viewData, tempData, context.HttpContext.Response.Output );
            var viewDataContainer = new ViewDataContainer( viewData );

            return new HtmlHelper( viewContext, viewDataContainer );
        }

        #region Nested type: View

        private class View : IView
        {
            #region IView Members

            public void Render( ViewContext viewContext, System.IO.TextWriter writer )
            {
                throw new InvalidOperationException( "Should not be invoked!" );
            }

            #endregion
        }

        #endregion

        #region Nested type: ViewDataContainer

        private class ViewDataContainer : IViewDataContainer
        {
            public ViewDataContainer( ViewDataDictionary viewData )
            {
                ViewData = viewData;
            }

            #region IViewDataContainer Members

            public ViewDataDictionary ViewData { get; set; }

            #endregion
        }

        #endregion
    }
}
