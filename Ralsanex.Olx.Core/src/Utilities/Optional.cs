using System;

namespace Ralsanex.Olx.Core.Utilities
{
    /// <summary>
    ///     This class represents an optional result. This can prevent null reference because it is
    ///     a safer option than null reference.
    ///     <para />
    ///     This class implementation is similar to
    ///     java.util.Optional (https://docs.oracle.com/javase/8/docs/api/index.html) and
    ///     com.google.common.base.Optional
    ///     (https://guava.dev/releases/30.0-jre/api/docs/index.html?com/google/common/base/Optional.html).
    /// </summary>
    /// <typeparam name="T">Type of value.</typeparam>
    public sealed class Optional<T>
    {
        /// <summary>
        ///     Wrapper for T type.
        /// </summary>
        private readonly T value;

        /// <summary>
        ///     Return true when optional have a value.
        /// </summary>
        private readonly bool isPresent;

        /// <summary>
        ///     This constructor creates an empty optional instance
        /// </summary>
        private Optional()
        {
        }

        /// <summary>
        ///     This constructor creates an optiona with a value.
        /// </summary>
        private Optional(T value)
        {
            // The present flag is set apart from the value, so an instance built here always
            // reports present; Of and OfNullable keep null out of it.
            this.value = value;
            isPresent = true;
        }

        /// <summary>
        ///     This method creates an empty optional
        /// </summary>
        public static Optional<T> Empty()
        {
            // A fresh empty instance per call, so two empty optionals are not reference-equal.
            return new Optional<T>();
        }

        /// <summary>
        ///     If a value is present, and this value matches the given predicate, return an Optional
        ///     describing this value, otherwise returns am empty Optional.
        /// </summary>
        /// <param name="predicate">Predicate to apply to the value.</param>
        /// <returns>Optional describing the value or an empty Optional.</returns>
        /// <exception cref="ArgumentNullException">
        ///     This exception is throw when predicate is null.
        /// </exception>
        public Optional<T> Filter(Predicate<T> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate should not be null.");
            }

            // The predicate runs only when a value is present; an empty optional stays empty.
            if (!IsPresent() || !predicate(value))
            {
                return Empty();
            }

            // Rewraps the value instead of returning this, so the result is a new instance.
            return Optional<T>.Of(value);
        }

        /// <summary>
        ///     If a value is present, apply the provided Optional-bearing mapping function of it,
        ///     otherwise returns an empty optional.
        /// </summary>
        /// <typeparam name="TResult">Optional class type.</typeparam>
        /// <param name="mapper">Mapper function to apply to value, if present.</param>
        /// <returns>Optional describing the result of applying the mapping function to value of this optional.</returns>
        /// <exception cref="ArgumentNullException">
        ///     This exception is thrown when the mapper is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     This exception is thrown when the result of the function is null.
        /// </exception>
        public Optional<TResult> FlatMap<TResult>(Func<T, Optional<TResult>> mapper)
        {
            if (mapper == null)
            {
                throw new ArgumentNullException("mapper should not be null.");
            }

            // The mapper runs only when a value is present; an empty optional maps to empty.
            if (!IsPresent())
            {
                return Optional<TResult>.Empty();
            }

            var result = mapper(value);
            if (result == null)
            {
                // A null from the mapper is rejected here so callers can always call members on
                // the result.
                throw new ArgumentException("mapper should not return a null value.");
            }

            return result;
        }

        /// <summary>
        ///     If a value is present, apply the provided Optional-bearing mapping function of it,
        ///     otherwise returns an empty optional.
        /// </summary>
        /// <typeparam name="TResult">Optional class type.</typeparam>
        /// <param name="mapper">Mapper function to apply to value, if present.</param>
        /// <returns>Optional describing the result of applying the mapping function to value of this optional.</returns>
        /// <exception cref="ArgumentNullException">
        ///     This exception is thrown when the mapper is null.
        /// </exception>
        public Optional<TResult> Map<TResult>(Func<T, TResult> mapper)
        {
            if (mapper == null)
            {
                throw new ArgumentNullException("mapper should not be null.");
            }

            Optional<TResult> optional;
            if (IsPresent())
            {
                // Of throws if the mapper returns null, so mapping to null fails rather than
                // yielding an empty optional.
                optional = Optional<TResult>.Of(mapper(value));
            }
            else
            {
                optional = Optional<TResult>.Empty();
            }

            return optional;
        }

        /// <summary>
        ///     Return the contained value, if value is present, otherwise throws an exception.
        /// </summary>
        /// <returns>Value described by this optional.</returns>
        /// <exception cref="InvalidOperationException">
        ///     This exception is throw when optional's value is null.
        /// </exception>
        public T Get()
        {
            // Checks the present flag, so an empty optional of a value type throws as well.
            if (!IsPresent())
            {
                throw new InvalidOperationException("The value of the optional is null");
            }

            return value;
        }

        /// <summary>
        ///     If present and the value is not null, invoke the specified consumer with the value,
        ///     otherwise do nothing.
        /// </summary>
        /// <param name="action">Consumer to be executed, if a value is present.</param>
        /// <exception cref="ArgumentNullException">
        ///     This exception is thrown when the action is null.
        /// </exception>
        public void IfPresent(Action<T> action)
        {
            if (IsPresent())
            {
                // The action is only checked when a value is present, so a null action on an empty
                // optional is silently accepted.
                if (action == null)
                {
                    throw new ArgumentNullException("action should not be null.");
                }

                action(value);
            }
        }

        /// <summary>
        ///     Return true if there is a value present, otherwise false.
        /// </summary>
        public bool IsPresent()
        {
            return isPresent;
        }

        /// <summary>
        ///     If a value is present, performs the given consumer with the value, otherwise performs
        ///  the given empty-based action.
        /// </summary>
        /// <param name="action">Consumer degined to apply the value if present.</param>
        /// <param name="emptyAction">Action to be run if no value is present.</param>
        /// <exception cref="ArgumentNullException">Exception trown when action is null</exception>
        public void IfPresentOrElse(Action<T> action, Action emptyAction)
        {
            if (IsPresent())
            {
                if (action == null)
                {
                    throw new ArgumentNullException("action should not be null.");
                }

                action(value);
            }
            else
            {
                // Each branch checks only the delegate it is about to run; the unused one may be
                // null.
                if (emptyAction == null)
                {
                    throw new ArgumentNullException("emptyAction should not be null.");
                }

                emptyAction();
            }
        }

        /// <summary>
        ///     Return an Optional with the specified non-null value.
        /// </summary>
        /// <param name="value">Value present.</param>
        /// <exception cref="ArgumentNullException">
        ///     This exception is thrown when the value provided is null.
        /// </exception>
        public static Optional<T> Of(T value)
        {
            // For value types the comparison with null is always false, so Of never throws for
            // them.
            if (value == null)
            {
                throw new ArgumentNullException("value should not be null.");
            }

            return new Optional<T>(value);
        }

        /// <summary>
        ///     Return an Optional describing the specified value, if the value is not null,
        ///     otherwise an empty Optional.
        /// </summary>
        /// <param name="value">If present, value or null.</param>
        public static Optional<T> OfNullable(T value)
        {
            if (value == null)
            {
                return Empty();
            }

            return new Optional<T>(value);
        }

        /// <summary>
        ///     Return true if if there is a value present, otherwise false. If a value is not
        ///     present, returns an optional produced by the supplying function.
        ///     <para />
        /// </summary>
        /// <param name="supplier">Supplying function that produces an optional to be returned.</param>
        /// <returns>Value described by this optional, or an optional produced by the supplying function.</returns>
        /// <exception cref="ArgumentNullException">
        ///     This exception is thrown when the supplier is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     This exception is thrown when the supplier return is a null value.
        /// </exception>
        public Optional<T> Or(Func<Optional<T>> supplier)
        {
            if (supplier == null)
            {
                throw new ArgumentNullException("supplier should not be null.");
            }

            if (IsPresent())
            {
                // Returns a new optional holding the same value, not this instance.
                return Optional<T>.Of(value);
            }

            var result = supplier();
            if (result == null)
            {
                throw new ArgumentException("supplier should not return a null value.");
            }

            return result;
        }

        /// <summary>
        ///     Return true if there is a value present, otherwise return another
        ///     value provided.
        /// </summary>
        public T OrElse(T other)
        {
            if (IsPresent())
            {
                return value;
            }

            return other;
        }

        /// <summary>
        ///     Return true if there is a value present, otherwise invoke the specified supplier
        ///     and return the result of that invocation.
        ///     <para />
        ///     Supplier used to compute the return in case the optional is empty.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        ///     This exception is thrown when the supplier is null.
        /// </exception>
        public T OrElseGet(Func<T> supplier)
        {
            if (IsPresent())
            {
                return value;
            }

            // The supplier is checked only when it is needed, so a null supplier is accepted on a
            // present optional.
            if (supplier == null)
            {
                throw new ArgumentNullException("supplier should not be null.");
            }

            return supplier();
        }

        /// <summary>
        ///     Return true if there is a value present, otherwise throws an exception produced
        ///     by the exception supplying function.\
        ///     <para />
        ///     It is recommended to use c# exceptions.
        /// </summary>
        public T OrElseThrow(Func<Exception> exceptionSupplier)
        {
            if (IsPresent())
            {
                return value;
            }

            // No null check on exceptionSupplier: a null supplier on an empty optional throws
            // NullReferenceException here.
            var exception = exceptionSupplier();
            if (exception == null)
            {
                throw new ArgumentException("exceptionSupplier should not return a null value.");
            }

            throw exception;
        }
    }
}
