using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Acquire.Library.Utilities
{
    /// <summary>
    /// Useful utility methods for collections, especially methods useful for replicating the contents of one collection into another.
    /// </summary>
    public static class CollectionUtilities
    {
        /// <summary>
        /// Produces a lazy enumerable sequence of the specified generic parameter objects.
        /// </summary>
        /// <typeparam name="T">The specified type to concat lazily.</typeparam>
        /// <param name="items">The original source sequence enumerable.</param>
        /// <param name="itemToAdd">The element to concatenate to the sequence.</param>
        /// <returns>An enumerable sequence with the concatenated items.</returns>
        public static IEnumerable<T> ConcatSingle<T>(this IEnumerable<T> items, T itemToAdd)
        {
            // Lazy: items is not touched until enumeration, so a null items throws only then.
            foreach (var item in items)
            {
                yield return item;
            }

            yield return itemToAdd;
        }

        /// <summary>
        /// Produces a lazy enumerable sequence of the specified generic parameter objects.
        /// </summary>
        /// <typeparam name="T">The specified type to prepend.</typeparam>
        /// <param name="items">The original source sequence enumerable.</param>
        /// <param name="itemToPrepend">The element to prepend to the enumerable.</param>
        /// <returns>An enumerable sequence with the prepended items.</returns>
        public static IEnumerable<T> PrependSingle<T>(this IEnumerable<T> items, T itemToPrepend)
        {
            // itemToPrepend is yielded before items is touched, so a null items throws only on the
            // second MoveNext.
            yield return itemToPrepend;

            foreach (var item in items)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Returns the index positon of the item in the collection.
        /// If the item is not found, it returns -1. Uses default equality.
        /// </summary>
        /// <typeparam name="T">The collection element type to match.</typeparam>
        /// <param name="item">The item to find the index of.</param>
        /// <param name="source">The enumerable to find the item in.</param>
        /// <returns>The index of the item or negative one if the item does not exist.</returns>
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            // A null source counts as not containing the item instead of throwing.
            if (source == null)
            {
                return -1;
            }

            return source.IndexOf(item, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Returns the index positon of the item in the collection.
        /// If the item is not found, it returns -1. 
        /// </summary>
        /// <typeparam name="T">The collection element type to match.</typeparam>
        /// <param name="item">The item to find the index of.</param>
        /// <param name="source">The enumerable to find the item in.</param>
        /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> used to determine if two items are equal.</param>
        /// <returns>The index of the item or negative one if the item does not exist.</returns>
        public static int IndexOf<T>(this IEnumerable<T> source, T item, IEqualityComparer<T> comparer)
        {
            if (source == null)
            {
                return -1;
            }

            var list = source as IList<T>;

            // IList.IndexOf uses default equality, so the shortcut is taken only when no other
            // comparer was requested.
            if (list != null && (comparer == null || comparer == EqualityComparer<T>.Default))
            {
                return list.IndexOf(item); // If this is a list, use the built-in IndexOf method for efficiency
            }

            int index = 0;
            foreach (var sourceItem in source)
            {
                // A null comparer falls back to default equality here too.
                if ((comparer ?? EqualityComparer<T>.Default).Equals(sourceItem, item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Adds a range of values to a collection.
        /// </summary>
        /// <typeparam name="T">The collection element type to match.</typeparam>
        /// <param name="collection">The collection to add a range to.</param>
        /// <param name="values">The enumberable with the values of the collection to add.</param>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> values)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            foreach (var value in values)
            {
                collection.Add(value);
            }
        }

        /// <summary>
        /// Removes a sequence of items from a collection.
        /// </summary>
        /// <typeparam name="T">The collection element type to match.</typeparam>
        /// <param name="collection">The collection to remove a range from.</param>
        /// <param name="values">The enumberable with the values of the collection to remove.</param>
        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> values)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            foreach (var value in values)
            {
                // Each value removes at most one matching element, and values not present are
                // ignored. A value listed twice removes two occurrences.
                collection.Remove(value);
            }
        }

        /// <summary>
        /// Inserts all the values in the <paramref name="values"/> sequence into a collection starting at the specified <paramref name="index"/>.
        /// </summary>
        /// <typeparam name="T">The collection element type to match.</typeparam>
        /// <param name="collection">The collection to modify, cannot be <c>null</c>.</param>
        /// <param name="index">The index to start inserting the values.</param>
        /// <param name="values">The values that need to be inserted.</param>
        public static void InsertRange<T>(this IList<T> collection, int index, IEnumerable<T> values)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            foreach (var value in values)
            {
                // The index advances so the inserted values keep their order. Example: inserting
                // [a, b] at 1 into [x, y] gives [x, a, b, y].
                collection.Insert(index, value);
                index++;
            }
        }

        /// <summary>
        /// Stops replicating changes between two collections that were started with <c>StartReplicatingChangesTo</c>.
        /// </summary>
        /// <param name="from">The collection to stop listening to collection changes for.</param>
        /// <param name="handle">The handle that was returned by the original <c>StartReplicatingChangesTo</c> call.</param>
        public static void StopReplicatingChanges(this INotifyCollectionChanged from, NotifyCollectionChangedEventHandler handle)
        {
            if (from == null)
            {
                throw new ArgumentNullException(nameof(from));
            }

            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            // When this returns, the event handler will no longer be called.
            from.CollectionChanged -= handle;
        }

        /// <summary>
        /// Replicates changes to the <paramref name="from"/> collection into <paramref name="to"/> every time the <paramref name="from"/> collection's list of elements change.
        /// Items are cast to the element type of <paramref name="to"/>.
        /// </summary>
        /// <typeparam name="TTo">The type of element in the receiving collection.</typeparam>
        /// <param name="from">The source collection to listen to and sync with all its list contents.</param>
        /// <param name="to">The target collection to replicate to when the source collection's list contents change.</param>
        /// <returns>
        /// The change event handler that is used to perform the copying of the collection.
        /// </returns>
        public static NotifyCollectionChangedEventHandler StartReplicatingChangesTo<TTo>(this INotifyCollectionChanged from, ICollection<TTo> to)
        {
            // Without a selector, items are cast to TTo, and removals go through the same cast.
            return from.StartReplicatingChangesTo(to, null);
        }

        /// <summary>
        /// Replicates changes to the <paramref name="from"/> collection into <paramref name="to"/>.
        /// The replication uses a selector function to generate the items placed inside <paramref name="to"/>.
        /// </summary>
        /// <typeparam name="TTo">The type of element in the receiving collection.</typeparam>
        /// <param name="from">The source that is currently being listened to.</param>
        /// <param name="to">The target collection to keep up with contents of.</param>
        /// <param name="selector">A function that used to select the target type from the specified object.</param>
        /// <param name="deselector">A function that maps a target item back to its source item, used to find the items to remove. If null, the removed items are passed into the selector.</param>
        /// <returns>
        /// The change event handler that is used to perform the copying of the collection.
        /// </returns>
        public static NotifyCollectionChangedEventHandler StartReplicatingChangesTo<TTo>(this INotifyCollectionChanged from, ICollection<TTo> to, Func<object, TTo> selector, Func<TTo, object> deselector = null)
        {
            // The public overloads never preserve order: new items are appended rather than
            // inserted at their source index.
            return StartReplicatingChangesTo(from, to, false, selector, deselector);
        }

        /// <summary>
        /// Computes whether a collection is <c>null</c> or has a default element count of zero.
        /// </summary>
        /// <typeparam name="T">The collection type to match.</typeparam>
        /// <param name="collection">The counted collection to test.</param>
        /// <returns>
        /// Returns <c>true</c> if the collection is <c>null</c> or has a <see cref="ICollection{T}.Count"/> of <c>0</c>; otherwise returns <c>false</c>.
        /// </returns>
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        private static NotifyCollectionChangedEventHandler StartReplicatingChangesTo<TTo>(this INotifyCollectionChanged from, ICollection<TTo> to, bool preserveOrder, Func<object, TTo> selector, Func<TTo, object> deselector = null)
        {
            if (from == null)
            {
                throw new ArgumentNullException(nameof(from));
            }

            if (to == null)
            {
                throw new ArgumentNullException(nameof(to));
            }

            if (selector == null)
            {
                // The default selector is a plain cast, which throws InvalidCastException for
                // items not of type TTo.
                selector = o => (TTo)o;
            }

            NotifyCollectionChangedEventHandler handler = (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    // A reset carries no item lists, so the target is cleared and rebuilt from the
                    // sender's current contents.
                    if (to.Count > 0)
                    {
                        to.Clear();
                    }

                    {
                        var senderc = sender as ICollection;
                        if (senderc != null && senderc.Count > 0)
                        {
                            // A reset is fully handled here, so the item lists below are not
                            // consulted.
                            to.AddRange(senderc.Cast<object>().Select(o => selector(o)));
                            return;
                        }
                    }

                    {
                        var senderc = sender as IEnumerable;
                        if (senderc != null)
                        {
                            // Also reached for an empty ICollection, which adds nothing. A sender
                            // that is not enumerable falls through with the target left empty.
                            to.AddRange(senderc.Cast<object>().Select(o => selector(o)));
                            return;
                        }
                    }
                }

                // Replace and Move carry both OldItems and NewItems, so old items are removed
                // before new ones are added. Without ordering, a moved item ends up appended.
                if (e.OldItems != null)
                {
                    if (deselector != null)
                    {
                        // Removing by source item works even when the selector builds new objects
                        // that never compare equal to stored ones. ToArray collects the matches
                        // first, because removing from to while Where still enumerates it would
                        // modify it mid-enumeration.
                        to.RemoveRange(to.Where(o => e.OldItems.Contains(deselector(o))).ToArray());
                    }
                    else
                    {
                        // Without a deselector, removal relies on the selector giving items equal
                        // to the stored ones under TTo's equality.
                        to.RemoveRange(e.OldItems.Cast<object>().Select(o => selector(o)));
                    }
                }

                if (e.NewItems != null)
                {
                    // Lazy: the selector runs only as the items are added.
                    var result = e.NewItems.Cast<object>().Select(o => selector(o));

                    if (preserveOrder)
                    {
                        var list = to as IList<TTo>;
                        if (list != null)
                        {
                            // Inserting at the source's index keeps the target in the source's
                            // order.
                            list.InsertRange(e.NewStartingIndex, result);
                            return;
                        }
                    }

                    to.AddRange(result);
                }
            };

            // The returned delegate is the only way to detach, by passing it to
            // StopReplicatingChanges. Each call creates a separate handler.
            from.CollectionChanged += handler;

            return handler;
        }
    }
}
