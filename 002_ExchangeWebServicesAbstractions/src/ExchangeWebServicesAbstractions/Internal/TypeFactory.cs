/*
 * Creates objects by reflection, including through non-public constructors, from a type and
 * constructor arguments fixed when the factory is built. CreateFromPrototype then copies a
 * prototype's public properties by name onto the new instance. This lets callers fill types whose
 * setters are not public. The static helpers build a one-off factory and return a single instance.
 */
namespace ExchangeWebServicesAbstractions.Internal
{
    using System;
    using System.Reflection;

    internal class TypeFactory
    {
        private readonly Type _type;
        private readonly object[] _ctorArgs;

        /// <summary>
        /// NonPublic lets both constructor lookup and property lookup reach internal and private
        /// members.
        /// </summary>
        private const BindingFlags Flags =
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public TypeFactory(Type type, params object[] ctorArgs)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            _type = type;
            _ctorArgs = ctorArgs;
        }

        public object CreateInstance()
        {
            // The constructor is chosen from the runtime types of _ctorArgs; a null or empty array
            // selects the parameterless constructor.
            return Activator.CreateInstance(_type, Flags, null, _ctorArgs, null);
        }

        public object CreateFromPrototype<TPrototype>(TPrototype prototype) where TPrototype : class
        {
            if (prototype == null)
            {
                throw new ArgumentNullException(nameof(prototype));
            }

            var instance = CreateInstance();

            // Properties come from the static type TPrototype, not the runtime type, so a derived
            // prototype passed as its base type contributes only the base's public properties.
            foreach (PropertyInfo prototypeProp in typeof(TPrototype).GetProperties())
            {
                var value = prototypeProp.GetValue(prototype, null);

                var realProp = instance.GetType().GetProperty(prototypeProp.Name, Flags);


                // Any prototype property without a writable, type-compatible counterpart aborts
                // the whole copy with InvalidOperationException, and the partly filled instance is
                // never returned.
                if (realProp == null)
                {
                    throw new InvalidOperationException(
                        string.Format("Target instance does not contain a property named '{0}'.",
                            prototypeProp.Name));
                }

                if (!realProp.CanWrite)
                {
                    throw new InvalidOperationException(
                        string.Format("The property '{0}' is read-only.", realProp.Name));
                }

                if (!realProp.PropertyType.IsAssignableFrom(prototypeProp.PropertyType))
                {
                    throw new InvalidOperationException(
                        string.Format(
                            "Target property '{0}' is of type '{1}', but type '{2}' was supplied in the prototype.",
                            realProp.Name, realProp.PropertyType, prototypeProp.PropertyType));
                }

                realProp.SetValue(instance, value, null);
            }

            return instance;
        }

        public static object CreateInstance(Type type, params object[] args)
        {
            var factory = new TypeFactory(type, args);

            return factory.CreateInstance();
        }

        public static T CreateInstance<T>(params object[] args)
        {
            var factory = new TypeFactory(typeof(T), args);

            return (T) factory.CreateInstance();
        }
    }
}
