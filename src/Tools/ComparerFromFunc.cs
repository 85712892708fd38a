/*
 * Wraps delegates as IComparer and IEqualityComparer so lambdas can be passed to sorting, hashing
 * and LINQ methods.
 */
using System;
using System.Collections.Generic;

namespace Tools
{

    public class FuncComparer<T> : IComparer<T>
    {
        readonly Func<T, T, int> _comparer;

        public FuncComparer(Func<T, T, int> comparer)
        {
            _comparer = comparer;
        }

        public int Compare(T x, T y)
        {
            return _comparer(x, y);
        }
    }

    public class FuncEqualityComparer<T> : IEqualityComparer<T>
    {
        readonly Func<T, T, bool> _comparer;
        readonly Func<T, int> _hash;

        public FuncEqualityComparer(Func<T, T, bool> comparer, Func<T, int> hash = null)
        {
            _comparer = comparer;
            _hash = hash;
        }

        public bool Equals(T left, T right)
        {
            return _comparer(left, right);
        }

        public int GetHashCode(T obj)
        {
            // Without a hash delegate every object hashes to 0, so hashed collections still work,
            // but equality is then decided by the comparer alone, one item at a time.
            return _hash?.Invoke(obj) ?? 0;
        }
    }
}
