using System.Linq;

namespace System.Reflection
{
    public static class ReflectionExtensions
    {
        /// <summary>Whether a value of <paramref name="type"/> can be used as a <typeparamref name="T"/>.</summary>
        public static bool IsA<T>(this Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // True for the same type, for subclasses and for implemented interfaces. For example,
            // typeof(List<int>).IsA<IEnumerable<int>>() is true.
            return typeof(T).IsAssignableFrom(type);
        }

        /// <summary>The public instance properties of the type.</summary>
        public static PropertyInfo[] GetPublicProperties(this Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>The one attribute of type <typeparamref name="T"/> on the member (inherited ones included), or <c>null</c>.</summary>
        public static T GetSingleAttribute<T>(this MemberInfo member) where T : Attribute
        {
            if (member == null) throw new ArgumentNullException(nameof(member));
            // SingleOrDefault throws InvalidOperationException where the attribute appears more
            // than once on the member.
            return member.GetCustomAttributes(typeof(T), true).OfType<T>().SingleOrDefault();
        }

        /// <summary>The type's name as C# writes it: "List&lt;String&gt;", "Int32?", "String[]".</summary>
        public static string GetPrettyName(this Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            if (type.IsArray)
            {
                // Rank 1 gives "[]" and rank 2 gives "[,]". A jagged int[][] recurses to
                // "Int32[][]".
                return type.GetElementType().GetPrettyName() + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            if (!type.IsGenericType)
            {
                return type.Name;
            }

            if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return type.GetGenericArguments()[0].GetPrettyName() + "?";
            }

            var name = type.Name;
            // Generic names carry an arity suffix, as in "Dictionary`2". It is cut off before the
            // argument list is added.
            var tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            // For an open generic type the arguments are the type parameters, so List<> gives
            // "List<T>".
            return name + "<" + string.Join(", ", type.GetGenericArguments().Select(GetPrettyName)) + ">";
        }

        /// <summary>The assembly's version (from its name).</summary>
        public static Version GetAssemblyVersion(this Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            return assembly.GetName().Version;
        }
    }
}
