/*
 * Turns lambdas such as x => x.Customer.Name into an Accessor over the property chain, and lists a
 * type's public static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace SyreTor.Reflection
{
    public static class ReflectionHelper
    {
        public static FieldInfo[] GetPublicStaticFields(Type type, bool includeInherited)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static | (includeInherited ? BindingFlags.FlattenHierarchy : BindingFlags.DeclaredOnly));
        }

        public static Accessor GetAccessor<T>(Expression<Func<T, object>> expression) => GetAccessor<T, object>(expression);

        public static Accessor GetAccessor<T, TValue>(this Expression<Func<T, TValue>> expression)
        {
            var properties = new List<PropertyInfo>();
            var body = expression.Body;
            // Strips the Convert node that boxing to object adds, so x => x.Age with an int
            // property still resolves.
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;
            while (body is MemberExpression member && member.Member is PropertyInfo property)
            {
                // The walk goes from the outermost member inward, so inserting at the front keeps
                // the order outward from the parameter: x.A.B gives [A, B].
                properties.Insert(0, property);
                body = member.Expression;
            }

            // Field access, method calls and chains not rooted at the lambda parameter, such as x
            // => other.Name, end the walk early and are rejected here.
            if (properties.Count == 0 || !(body is ParameterExpression))
                throw new ArgumentException("Expression is not a property access: " + expression, nameof(expression));

            return new Accessor(properties);
        }

        public static PropertyInfo GetProperty<T, TValue>(Expression<Func<T, TValue>> expression) => GetAccessor(expression).InnerProperty;
    }
}
