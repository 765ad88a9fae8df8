/*
 * Turns a lambda call on a controller into route values and a URL. ActionInfo's constructor hands
 * the expression to ActionExpression.GetRouteValues, which takes the controller and action names
 * from the type, method and attribute and evaluates each argument. GetUrl later splits those
 * values: plain ones are resolved by UrlHelper, and list values are appended as repeated query
 * parameters.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace SyreTor.Helpers
{
    /// <summary>
    /// An action of <typeparamref name="TController"/> named by a call, e.g. <c>c =&gt; c.Edit(id)</c>: its controller
    /// and action names and the call's arguments as route values.
    /// </summary>
    public class ActionInfo<TController> where TController : IController
    {
        public ActionInfo(Expression<Func<TController, object>> action)
        {
            RouteValues = ActionExpression.GetRouteValues(action);
        }

        public RouteValueDictionary RouteValues { get; }

        public string GetUrl(UrlHelper url) => ActionExpression.GetUrl(url, RouteValues);
    }

    internal static class ActionExpression
    {
        public static RouteValueDictionary GetRouteValues<TController>(Expression<Func<TController, object>> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var body = action.Body;
            // The lambda returns object, so the call may arrive wrapped in Convert nodes (boxing
            // or a cast); these are peeled off to reach it.
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;

            if (!(body is MethodCallExpression call))
                throw new ArgumentException("Expected a call of an action method, e.g. c => c.Index()", nameof(action));

            // HomeController becomes Home; a type without the suffix keeps its full name.
            var controllerName = typeof(TController).Name;
            if (controllerName.EndsWith("Controller", StringComparison.Ordinal))
                controllerName = controllerName.Substring(0, controllerName.Length - "Controller".Length);

            // An [ActionName] on the method wins over the method's own name.
            var actionName = call.Method.GetCustomAttribute<ActionNameAttribute>()?.Name ?? call.Method.Name;

            var routeValues = new RouteValueDictionary { ["controller"] = controllerName, ["action"] = actionName };
            var parameters = call.Method.GetParameters();
            // Arguments pair with parameters by position, and a null argument is left out of the
            // values; e.g. c => c.Edit(5, null) yields controller, action and only the first
            // parameter.
            for (var i = 0; i < parameters.Length; i++)
            {
                var value = Evaluate(call.Arguments[i]);
                if (value != null)
                    routeValues[parameters[i].Name] = value;
            }

            return routeValues;
        }

        /// <summary>The URL of the route values; values that are lists become repeated query parameters (name=1&amp;name=2).</summary>
        public static string GetUrl(UrlHelper url, RouteValueDictionary routeValues)
        {
            var simpleValues = new RouteValueDictionary();
            var query = new StringBuilder();
            foreach (var pair in routeValues)
            {
                if (pair.Value is IEnumerable values && !(pair.Value is string))
                {
                    // A string is also IEnumerable, hence its exclusion above. ids = {1, 2} gives
                    // ids=1&ids=2; an empty list adds nothing and drops the key entirely.
                    foreach (var value in values)
                        query.Append(query.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(pair.Key)).Append('=').Append(HttpUtility.UrlEncode(Convert.ToString(value)));
                }
                else
                {
                    simpleValues[pair.Key] = pair.Value;
                }
            }

            var result = url.RouteUrl(simpleValues);
            if (query.Length == 0)
                return result;
            // Appends with & when routing already put extra values into a query string.
            return result + (result.Contains("?") ? "&" : "?") + query;
        }

        private static object Evaluate(Expression argument)
        {
            if (argument is ConstantExpression constant)
                return constant.Value;

            // Non-constant arguments (locals, fields, calls) are boxed to object, compiled and
            // invoked, so each use compiles a delegate and reads captured values at that moment.
            return Expression.Lambda<Func<object>>(Expression.Convert(argument, typeof(object))).Compile()();
        }
    }
}
