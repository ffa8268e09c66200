/*
 * Keeps items of the type parameter in an untyped ArrayList, casting on each read, and exposes
 * list operations plus non-generic enumeration. Indices follow ArrayList rules, so an index
 * outside the range throws, while Insert also accepts an index equal to Count and appends there.
 */
using System;
using System.Collections;

namespace ELLEDEX.Framework.Common
{
    /// <summary>
    /// The type parameter is named Type, so inside this class Type means the parameter, not
    /// System.Type.
    /// </summary>
    public sealed class GenericCollection<Type> : IEnumerable
    {
        private ArrayList innerList = new ArrayList();

        public int Count
        {
            get
            {
                return this.innerList.Count;
            }
        }

        public Type this[int index]
        {
            get
            {
                return (Type)this.innerList[index];
            }
            set
            {
                this.innerList[index] = value;
            }
        }

        public GenericCollection()
        {
        }

        public void Add(Type item)
        {
            this.innerList.Add(item);
        }

        public void Insert(int index, Type item)
        {
            this.innerList.Insert(index, item);
        }

        public int IndexOf(Type item)
        {
            // IndexOf, Contains and Remove compare with Equals, and Remove drops only the first
            // match and ignores an item that is absent.
            return this.innerList.IndexOf(item);
        }

        public bool Contains(Type item)
        {
            return this.innerList.Contains(item);
        }

        public void Remove(Type item)
        {
            this.innerList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            this.innerList.RemoveAt(index);
        }

        public void Clear()
        {
            this.innerList.Clear();
            // TrimToSize after clearing shrinks the backing array's capacity, so later adds grow
            // it again from a small size.
            this.innerList.TrimToSize();
        }

        public IEnumerator GetEnumerator()
        {
            // The enumerator comes from ArrayList, so changing the collection during a foreach
            // throws on the next step.
            return this.innerList.GetEnumerator();
        }
    }
}
