namespace System.ComponentModel
{
    /// <summary>A remark on a type, e.g. for the API documentation page.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RemarksAttribute : Attribute
    {
        /// <summary>
        /// Only one remark per target, as AllowMultiple is false.
        /// </summary>
        public RemarksAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
