namespace System.Web.Mvc
{
    public static class ControllerExtensions
    {
        /// <summary>A value of the request (form, query string, route) by name, or null.</summary>
        public static string BindFromRequest(this Controller controller, string name)
        {
            var result = controller.ValueProvider.GetValue(name);
            // The raw text as sent. Null when no value provider knows the name.
            return result?.AttemptedValue;
        }
    }

    public static class ModelStateDictionaryExtensions
    {
        /// <summary>Adds an error that belongs to the model as a whole (no field): the model is then not valid.</summary>
        public static void AddModelError(this ModelStateDictionary modelState, string errorMessage)
        {
            // The empty key is the one validation summaries list as errors of the whole model.
            modelState.AddModelError(string.Empty, errorMessage);
        }
    }
}
