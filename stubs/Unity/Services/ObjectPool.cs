// Stand-in for the Unity engine: ObjectPool<T>, a stack of released objects handed out again by Get, counted as Unity counts them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        private readonly Func<T> _createFunc;
        private readonly Action<T> _actionOnGet;
        private readonly Action<T> _actionOnRelease;
        private readonly Action<T> _actionOnDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;
        private readonly List<T> _inactive;
        private readonly HashSet<T> _inactiveSet = new HashSet<T>(ReferenceEqualityComparer.Instance);
        private int _countAll;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null)
            {
                throw new ArgumentNullException(nameof(createFunc));
            }
            if (maxSize <= 0)
            {
                throw new ArgumentException("Max size must be greater than 0", nameof(maxSize));
            }
            _createFunc = createFunc;
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
            _inactive = new List<T>(defaultCapacity);
        }

        /// <summary>Objects the pool made itself (createFunc, in Get) and has not destroyed.</summary>
        private int CountAll => _countAll;

        /// <summary>Objects kept for a later Get.</summary>
        private int CountInactive => _inactive.Count;

        /// <summary>CountAll less CountInactive: below zero while the pool keeps objects made elsewhere and released to it.</summary>
        public int CountActive => CountAll - CountInactive;

        /// <summary>The most recently released object, or a new one from createFunc when none is kept.</summary>
        public T Get()
        {
            T element;
            if (_inactive.Count == 0)
            {
                element = _createFunc();
                _countAll++;
            }
            else
            {
                element = _inactive[_inactive.Count - 1];
                _inactive.RemoveAt(_inactive.Count - 1);
                _inactiveSet.Remove(element);
            }
            _actionOnGet?.Invoke(element);
            return element;
        }

        /// <summary>Keeps the object for a later Get; past maxSize kept objects it goes to actionOnDestroy instead and is no longer counted.</summary>
        public void Release(T element)
        {
            if (_collectionCheck && element != null && _inactiveSet.Contains(element))
            {
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            }
            _actionOnRelease?.Invoke(element);
            if (_inactive.Count < _maxSize)
            {
                _inactive.Add(element);
                if (element != null)
                {
                    _inactiveSet.Add(element);
                }
            }
            else
            {
                _actionOnDestroy?.Invoke(element);
                _countAll--;
            }
        }
    }
}
