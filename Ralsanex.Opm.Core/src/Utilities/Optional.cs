namespace Ralsanex.Opm.Core.Utilities
{
    /// <summary>
    /// a utilitiy class to mimic Java 8's Optional
    /// </summary>
    /// <typeparam name="T">underlying wrapped type</typeparam>
    public sealed class Optional<T>
    {
        private readonly T value;
        /// <summary>
        /// Kept separate from value so that a present default value, such as 0, can be told apart
        /// from empty.
        /// </summary>
        private readonly bool isPresent;

        /// <summary>
        /// Leaves isPresent false, which is the empty state.
        /// </summary>
        private Optional() { }

        private Optional(T value)
        {
            this.value = value;
            this.isPresent = true;
        }

        /// <summary>
        /// create an optional holding no value
        /// </summary>
        /// <returns>Optional</returns>
        public static Optional<T> Empty() { return new Optional<T>(); }

        /// <summary>
        /// return if data present as per Java 8
        /// </summary>
        /// <returns></returns>
        public bool IsPresent()
        {
            return isPresent;
        }

        /// <summary>
        /// wrap a existing value that may be null
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Optional</returns>
        static public Optional<T> OfNullable(T value)
        {
            // For a non-nullable value type the null check is never true, so the result is always
            // present.
            return value == null ? Empty() : new Optional<T>(value);
        }

        /// <summary>
        /// if existing value is null will return 'other' otherwise
        /// existing value
        /// </summary>
        /// <param name="other">another value</param>
        /// <returns></returns>
        public T OrElse(T other)
        {
           // Returns other only when empty; a present value is returned even if it equals
           // default(T).
           return IsPresent() ? value : other;
        }
    }
}
