/*
 * Keeps categories keyed by their Name and exposes them both as a collection of categories and as
 * a string-keyed dictionary. Every add path ends in Add(ICategory), which skips any item whose
 * name is already a key. The keyed setters and pair-based methods reject a value whose Name
 * differs from its key, so each stored key equals its value's Name. Serialization writes only the
 * values, as an array under "AsArray", and the protected constructor rebuilds the dictionary by
 * adding them again. A static helper collects a category together with its chain of owners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ralrilor.Classifier;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Named collection of objects
    /// </summary>
    [Serializable]
    public class CategoryDictionary: ICollection<ICategory>, IDictionary<string, ICategory>, ISerializable
    {
        /// <summary>
        /// Reads the array written by GetObjectData and adds it again through the sequence
        /// constructor, so duplicate names collapse to the first one.
        /// </summary>
        protected CategoryDictionary(SerializationInfo info, StreamingContext context)
            : this((ICategory[]) info.GetValue("AsArray", typeof (ICategory[])))
        {}

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CategoryDictionary()
        {
            _container = new Dictionary<string, ICategory>();
        }

        /// <summary>
        /// Constructor with addition from Array
        /// </summary>
        public CategoryDictionary(IEnumerable<ICategory> array)
            : this()
        {
            // AddRange ignores a null sequence, so passing null yields an empty dictionary.
            AddRange(array);

        }

        /// <summary>
        /// Constructor with initial capacity.
        /// </summary>
        public CategoryDictionary(int capacity)
        {
            _container = new Dictionary<string, ICategory>(capacity);
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        public void Add(ICategory item)
        {
            // A null category is rejected here because its Name is needed as the key.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // A category whose Name is already a key is skipped, not replaced; adding two
            // different categories both named "Sport" keeps the first one.
            if (!Contains(item))
            {
                // The Name becomes the key, and Dictionary.Add throws if that Name is null.
                _container.Add(item.Name, item);
            }
        }


        /// <summary>
        /// Adds items one at a time in sequence order, so a null element throws partway through and
        /// later duplicates are skipped.
        /// </summary>
        public void AddRange(IEnumerable<ICategory> array)
        {
            if (array != null)
            {
                foreach (ICategory category in array)
                {
                    Add(category);
                }
            }
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            _container.Clear();
        }

        /// <summary>
        /// Determines whether the collection contains a specific value.
        /// </summary>
        public bool Contains(ICategory item)
        {
            if (item == null)
            {
                return false;
            }
            // Membership is decided by Name alone, not by object identity.
            return _container.ContainsKey(item.Name);
        }

        /// <summary>
        /// Copies the elements of the collection to an System.Array, starting at a particular System.Array index.
        /// </summary>
        public void CopyTo(ICategory[] array, int arrayIndex)
        {
            // Values are copied in the dictionary's enumeration order.
            _container.Values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count
        {
            get { return _container.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the collection.
        /// </summary>
        public bool Remove(ICategory item)
        {
            if (item == null)
            {
                return false;
            }
            // Removal is by Name, so any category with the same name removes the stored one.
            return _container.Remove(item.Name);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// (Inherited from IEnumerable<T>)
        /// </summary>
        public IEnumerator<ICategory> GetEnumerator()
        {
            return _container.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _container.Values.GetEnumerator();
        }


        #region IDictionary<string,ICategory> Members

        public void Add(string key, ICategory value)
        {
            // Goes through the pair overload, so a key that differs from value.Name throws
            // ArgumentException before anything is stored.
            Add(new KeyValuePair<string, ICategory>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return _container.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get { return _container.Keys; }
        }

        public bool Remove(string key)
        {
            return _container.Remove(key);
        }

        public bool TryGetValue(string key, out ICategory value)
        {
            return _container.TryGetValue(key, out value);
        }

        public ICollection<ICategory> Values
        {
            get { return _container.Values; }
        }

        public ICategory this[string key]
        {
            get
            {
                // Returns null for a missing key, where a plain Dictionary indexer would throw.
                if (!ContainsKey(key))
                {
                    return null;
                }
                return _container[key];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Unlike Add, the setter overwrites an existing entry, but only when the value's
                // Name equals the key.
                if (value.Name != key)
                {
                    throw new System.ArgumentException("Arguments's property Name does not corresponds given Key.", "value");
                }
                _container[key] = value;
            }
        }

        public ICategory this[ICategory category]
        {
            get
            {
                if (category != null)
                {
                    // The lookup uses the category's Name, so any object with that name finds the
                    // stored category.
                    return this[category.Name];
                }
                return null;
            }
            set
            {
                if (category == null)
                {
                    throw new ArgumentNullException("category");
                }
                this[category.Name] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,ICategory>> Members

        public void Add(KeyValuePair<string, ICategory> item)
        {
            if (item.Value == null)
            {
                throw new ArgumentNullException();
            }
            // Keeps the key-equals-Name rule, then delegates to Add(ICategory), so a duplicate
            // name is still skipped silently.
            if (item.Value.Name != item.Key)
            {
                throw new ArgumentException("Value's property Name does not corresponds given Key.", "item");
            }
            Add(item.Value);
        }

        public bool Contains(KeyValuePair<string, ICategory> item)
        {
            if (item.Value == null)
            {
                return false;
            }
            // A pair is reported as contained only if its key matches its value's Name and that
            // name is stored; the stored object may differ from the pair's value.
            if (item.Value.Name != item.Key)
            {
                return false;
            }
            return Contains(item.Value);
        }

        public void CopyTo(KeyValuePair<string, ICategory>[] array, int arrayIndex)
        {
            (_container as ICollection<KeyValuePair<string, ICategory>>).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<string, ICategory> item)
        {
            if (item.Value == null)
            {
                return false;
            }
            if (item.Value.Name != item.Key)
            {
                return false;
            }
            // After the consistency check, removal is by key; the stored value is not compared
            // with the pair's value.
            return Remove(item.Key);
        }
        #endregion

        #region IEnumerable<KeyValuePair<string,ICategory>> Members

        IEnumerator<KeyValuePair<string, ICategory>> IEnumerable<KeyValuePair<string, ICategory>>.GetEnumerator()
        {
            return (_container as IEnumerable<KeyValuePair<string, ICategory>>).GetEnumerator();
        }

        #endregion

        #region IEnumerable<ICategory> Members
        /// <summary>
        /// This field is not serialized; GetObjectData writes its values instead and the protected
        /// constructor rebuilds it.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, ICategory> _container;

        public ICategory[] ToArray()
        {
            // The array is sized to Count and filled through CopyTo, so it is a snapshot in
            // dictionary order.
            ICategory[] result = new ICategory[Count];
            CopyTo(result, 0);
            return result;
        }

        public IList<ICategory> ToList()
        {
            return new List<ICategory>(Values);
        }

        #endregion

        #region static

        /// <summary>
        /// Adds the category, then recurses into its Owner; for C owned by B owned by A the result
        /// holds C, B and A. A null category gives an empty result.
        /// </summary>
        public static CategoryDictionary GetSubTree(ICategory category)
        {
            CategoryDictionary result = new CategoryDictionary();
            if (category != null)
            {
                result.Add(category);
                if (category.Owner != null)
                {
                    result.AddRange(GetSubTree(category.Owner));
                }
            }
            return result;
        }

        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the values are stored, under the name the deserializing constructor reads back.
            info.AddValue("AsArray", ToArray());
        }

        #endregion
    }
}
