using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Acquire.Library.Serialization
{
    /// <summary>
    /// A thread-safe object to store flyweights of objects of a given type.
    /// </summary>
    /// <typeparam name="T">The type of the object being flyweighted.</typeparam>
    public class Flyweighter<T> : IReadOnlyFlyweighter<T>
        where T : class
    {
        /// <summary>
        /// The dictionary that holds the flyweights.
        /// </summary>
        /// <remarks>It is stored in terms of a <see cref="ConcurrentDictionary{TKey,TValue}"/> so that the object can be thread-safe.</remarks>
        private ConcurrentDictionary<T, T> conDictionary;

        /// <summary>
        /// The list of flyweighted objects.
        /// </summary>
        private IDictionary<T, T> dictionary;
        /// <summary>
        /// Kept so Flush can rebuild the dictionary with the same equality rule. Without it, a
        /// flushed instance would fall back to default equality.
        /// </summary>
        private IEqualityComparer<T> comparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Flyweighter{T}"/> class.
        /// </summary>
        /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> to use when evaluating the flyweights.</param>
        public Flyweighter(IEqualityComparer<T> comparer = null)
        {
            // Essentially our dictionary is a list of flyweights whose values are dupe-free.
            dictionary = conDictionary = comparer != null
                ? new ConcurrentDictionary<T, T>(comparer)
                : new ConcurrentDictionary<T, T>();

            this.comparer = comparer;
        }

        /// <summary>
        /// Gets all the entries (all values) of the <see cref="Flyweighter{T}"/>, allows enumerating them.
        /// </summary>
        /// <value>
        /// All the values cached in the current <see cref="Flyweighter{T}"/>.
        /// </value>
        public IEnumerable<T> Entries
        {
            // Values of a ConcurrentDictionary is a point-in-time copy, so enumerating it is
            // unaffected by later Apply or Flush calls.
            get
            {
                // We are only interested in the value counterpart.
                return this.dictionary.Values;
            }
        }

        /// <summary>
        /// Indicates whether or not the specified object has already been flyweighted.
        /// </summary>
        /// <param name="value">The value of <typeparamref name="T"/> to evaluate.</param>
        /// <returns><c>true</c> if it has already been flyweighted; otherwise, <c>false</c>.</returns>
        /// <example>
        /// <code>
        /// var text = new Flyweighter&lt;string&gt;();
        /// var message = "Hello, World!";
        /// if (text.IsFlyweighted(message) == false)
        /// {
        ///     // The result of this method is always the case the first time it is run since we haven't
        ///     // applied the flyweight yet, but instead it is evaluated in an if statement to illustrate
        ///     // how one might use the method in practice.
        ///     text.Apply(message);
        /// }
        /// </code>
        /// </example>
        /// <seealso cref="IReadOnlyFlyweighter{T}.IsFlyweighted"/>
        public bool IsFlyweighted(T value)
        {
            // ConcurrentDictionary rejects null keys, so null is reported here under this
            // parameter's own name.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            T existing;
            // This is only a lookup and never adds, so an unseen value keeps returning false until
            // Apply stores it.
            return this.dictionary.TryGetValue(value, out existing);
        }

        /// <summary>
        /// Applies the flyweighting behaviour to the specified value.
        /// </summary>
        /// <param name="value">The value to apply the behaviour to.</param>
        /// <returns>The value of a flyweight.</returns>
        /// <remarks>If the flyweight does not currently exist, it is created as a result of this method.</remarks>
        /// <example>
        /// <code>
        /// var text = new Flyweighter&lt;string&gt;();
        /// var message = "Hello, World!";
        /// var ref1 = text.Apply(message);
        /// var ref2 = text.Apply(message);
        /// if (ReferenceEquals(ref1, ref2))
        /// {
        ///     // The original message and ref1 are the same instance in memory,
        ///     // so we don't occupy another slot in memory across our program for the same message.
        /// }
        /// </code>
        /// </example>
        public T Apply(T value)
        {
            // Since we can't apply the behaviour with any value, we simply return the value that was given
            // to us; if it was null.
            if (value == null)
            {
                return null;
            }

            // The first instance stored for an equal value wins. Later calls, including concurrent
            // ones, get that stored instance back rather than their own argument.
            return this.conDictionary.GetOrAdd(value, value);
        }

        /// <summary>
        /// Tries to get the flyweight of the specified value, if it exists.
        /// </summary>
        /// <param name="value">The value to obtain the flyweight for.</param>
        /// <returns>If the flyweight does not exist, then the method returns the value unchanged; otherwise,
        /// it returns the flyweight of the object.</returns>
        /// <remarks>Unlike the <see cref="Apply"/> method, this method does not affect the state of the
        /// referenced <see cref="Flyweighter{T}"/> object. The value itself is returned if it
        /// does not already exist within the collection.</remarks>
        public T TryApply(T value)
        {
            T flyweight;
            // There is no null check here, so a null value reaches TryGetValue, which throws
            // ArgumentNullException; Apply returns null instead.
            if (this.conDictionary.TryGetValue(value, out flyweight))
            {
                return flyweight;
            }

            return value;
        }

        /// <summary>
        /// Removes the cached values from this instance, if there were any.
        /// </summary>
        /// <remarks>
        /// Subsequent calls to <see cref="TryApply(T)"/> will return the value passed in
        /// until the value is flyweighted again with <see cref="Apply(T)"/>.
        /// </remarks>
        public void Flush()
        {
            // Both fields are replaced together with a fresh dictionary rather than cleared, so
            // they always refer to the same instance. An Entries copy taken earlier still lists
            // the old flyweights.
            dictionary = conDictionary = comparer != null
                ? new ConcurrentDictionary<T, T>(comparer)
                : new ConcurrentDictionary<T, T>();
        }
    }
}
