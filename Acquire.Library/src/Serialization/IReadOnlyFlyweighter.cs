using System.Collections;
using System.Collections.Generic;

namespace Acquire.Library.Serialization
{
    /// <summary>
    /// Defines an interface for a flyweight, ie where a unique list
    /// of frequently used values are stored which can be substituted
    /// for requests for new values which are identical.
    /// This definition allows a Flyweight to be 
    /// provided during deserialisation to ensure that equal values
    /// are replaced by the flyweight instance.
    /// Used by getting all entries, and then creating an <see cref="IFlyweighter{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of object.</typeparam>
    public interface IReadOnlyFlyweighter<T> where T : class
    {
        /// <summary>
        /// Gets all entries in this repository.
        /// </summary>
        IEnumerable<T> Entries { get; }

        /// <summary>
        /// Determines if the given value is in the flyweight.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>True if the value is in the flyweight, false otherwise.</returns>
        bool IsFlyweighted(T value);

        /// <summary>
        /// Tries to apply the given value.  If the value
        /// is already in the flyweight, then the flyweight instance
        /// is returned instead, otherwise the instance provided is returned unchanged
        /// (and remains unflyweighted).
        /// </summary>
        /// <param name="value">The value to try and flyweight.</param>
        /// <returns>The flyweight instance if the value is already
        /// flyweighted, otherwise the value provided is returned.</returns>
        T TryApply(T value);
    }
}
