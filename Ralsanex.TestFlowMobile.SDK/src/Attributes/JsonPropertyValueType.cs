namespace Ralsanex.TestFlowMobile.SDK.Attributes
{
    /// <summary>
    /// The JSON value type a property is written as.
    /// </summary>
    public enum JsonPropertyValueType
    {
        /// <summary>
        /// A JSON number.
        /// </summary>
        Number
    }
}
