/*
 * Holds an e-mail address regular expression and helpers that turn delegates into 'Type.Method'
 * text. Both GetCalledMethodName overloads shorten method names through GetMethodName. The Func
 * overload wraps the delegate in an expression tree and lets the nested ExpressionVisitor record
 * the type and method of the call.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CalteRo
{
  public class Utils
  {
    /// <summary>
    /// Email address must be RFC822 compliant
    /// </summary>
    /// <see cref="http://www.ietf.org/rfc/rfc0822.txt">RFC0822</see>
    public static readonly Regex EmailRegex = new Regex(@"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|((([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,})|([a-zA-Z\-0-9]{3,})))$", RegexOptions.Compiled);

    /// <summary>
    /// A null address makes Regex.IsMatch throw ArgumentNullException.
    /// </summary>
    public static bool IsValidEmailAddress(string emailAddress)
    {
      return EmailRegex.IsMatch(emailAddress);
    }
    internal static string GetCalledMethodName(Action action)
    {
      var methodName = GetMethodName(action.Method);
      return action.Method.DeclaringType.Name + "." + methodName;
    }


    internal static string GetCalledMethodName<T>(Func<T> call)
    {
      // A null Target means a static method, which is called without an instance. Otherwise the
      // target is embedded as a constant, so the visitor can see its type.
      Expression<Func<T>> expr = Expression.Lambda<Func<T>>(call.Target == null
        ? Expression.Call(call.Method)
        : Expression.Call(Expression.Constant(call.Target), call.Method));
      var visitor = new MethodCallExpressionVisitor();
      // The tree holds a single method call, so CalledMethodName ends up naming call.Method.
      visitor.Visit(expr);

      return visitor.CalledMethodName;
    }

    /// <summary>
    /// Example: '&lt;Run&gt;b__0_0' loses its first character and is cut at the '&gt;', which gives
    /// 'Run'. A plain name such as 'Execute' has no '&gt;', so Substring(0, -1) throws and the full
    /// name is returned.
    /// </summary>
    private static string GetMethodName(MethodInfo method)
    {
      try
      {
        var name = method.Name.Substring(1);
        name = name.Substring(0, name.IndexOf('>'));

        return name;
      }
      catch
      {
        return method.Name;
      }
    }

    private static string GetMethodOwner(MethodCallExpression node)
    {
      var methodOwner = node.Method.DeclaringType.Name;
      if (methodOwner.StartsWith("<>"))
      {
        if (node.Object.Type.DeclaringType != null)
        {
          methodOwner = node.Object.Type.DeclaringType.Name;
        }
        else
        {
          methodOwner = node.Object.Type.Name;
        }
      }

      return methodOwner;
    }

    private class MethodCallExpressionVisitor : ExpressionVisitor
    {
      public string CalledMethodName { get; private set; }

      protected override Expression VisitMethodCall(MethodCallExpression node)
      {
        var methodName = Utils.GetMethodName(node.Method);
        CalledMethodName = GetDeclaringTypeName(node) + "." + methodName;

        return base.VisitMethodCall(node);
      }

      private static string GetDeclaringTypeName(MethodCallExpression node)
      {
        // For a nested type, the name of its outer type is used instead, going up one level only.
        var type = node.Object != null ? node.Object.Type : node.Method.DeclaringType;

        if (type.DeclaringType != null)
        {
          type = type.DeclaringType;
        }

        return type.Name;
      }
    }
  }

}
