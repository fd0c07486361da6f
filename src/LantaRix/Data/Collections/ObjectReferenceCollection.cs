/*
 * Holds a list of objects and tests membership by reference identity, ignoring any Equals
 * override, so equal but distinct objects count separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LantaRix.Data.Collections
{
    /// <summary>
    /// Class for comparison of structures. A simple list of objects, with which it compares reference with Object.ReferenceEquals() function.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count: {list.Count}")]
    public class ObjectReferenceCollection
    {
        List<object> list;
        public ObjectReferenceCollection()
        {
            list = new List<object>();
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool Contains(object o)
        {
            // Linear scan, so each call costs time in proportion to Count.
            return list.Exists(x => (object.ReferenceEquals(x, o) == true));
        }

        /// <summary>
        /// Does not check for duplicates; TryAdd keeps each reference at most once.
        /// </summary>
        public void Add(object o)
        {
            list.Add(o);
        }

        public bool TryAdd(object o)
        {
            if (list.Exists(x => (object.ReferenceEquals(x, o) == true)))
                return false;
            list.Add(o);
            return true;
        }

        public void Clear()
        {
            list.Clear();
        }

        public override string ToString()
        {
            return string.Format("Count: {0}", list.Count);
        }
    }
}
