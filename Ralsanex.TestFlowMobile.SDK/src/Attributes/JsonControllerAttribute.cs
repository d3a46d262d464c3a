namespace Ralsanex.TestFlowMobile.SDK.Attributes
{
    using System;

    /// <summary>
    /// Marks a property with the JSON value type it is written as.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class JsonControllerAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonControllerAttribute"/> class.
        /// </summary>
        /// <param name="valueType">The JSON value type of the property.</param>
        public JsonControllerAttribute(JsonPropertyValueType valueType)
        {
            this.ValueType = valueType;
        }

        /// <summary>
        /// Gets the JSON value type of the property.
        /// </summary>
        public JsonPropertyValueType ValueType { get; private set; }
    }
}
