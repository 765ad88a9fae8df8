using System;
using System.Web.Mvc;
using System.Web.Routing;

namespace Tallerel.InversionOfControl
{
    /// <summary>Creates controllers through the application's one container, so that their constructors get their services.</summary>
    public class ControllerFactory : DefaultControllerFactory
    {
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            // No controller type was matched, so the base class produces its not-found result.
            if (controllerType == null)
                return base.GetControllerInstance(requestContext, null); // 404 for an unknown controller

            // Concrete controllers need no registration: StructureMap builds them and fills their
            // constructor arguments from the container.
            return (IController)ObjectFactory.Container.GetInstance(controllerType);
        }
    }
}
