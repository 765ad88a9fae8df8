/*
 * Resolves T from the single container that ObjectFactory holds.
 */
using Tallerel.InversionOfControl;

namespace Tallerel
{
    public static class IoC
    {
        public static T Resolve<T>() => ObjectFactory.Container.GetInstance<T>();
    }
}
