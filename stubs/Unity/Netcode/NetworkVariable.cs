// Stand-in for Unity Netcode: NetworkVariable and NetworkList (one process: every change is seen at once).
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Netcode
{
    /// <summary>
    /// Stands in for Netcode's synced state within one process: each permission enum keeps a single
    /// value, and both constructors ignore the permissions passed to them.
    /// </summary>
    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server }

    public class NetworkVariable<T> : IDisposable
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        /// <summary>Raised once per change, on the writer (the only peer in this process).</summary>
        public OnValueChangedDelegate OnValueChanged;

        private T value;

        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }

        public virtual void Dispose() { }
    }

    /// <summary>
    /// Unlike Netcode's event, which also carries the change's Type and Index, this holds only
    /// Value and PreviousValue, so a listener cannot tell Add, RemoveAt and Clear apart.
    /// </summary>
    public struct NetworkListEvent<T>
    {
        public T Value;
        public T PreviousValue;
    }

    public class NetworkList<T> : IEnumerable<T>, IDisposable where T : unmanaged, IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        public event OnListChangedDelegate OnListChanged;

        private readonly List<T> list = new List<T>();

        public NetworkList(IEnumerable<T> values = null,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            if (values != null) list.AddRange(values);
        }

        public int Count => list.Count;

        public T this[int index]
        {
            get => list[index];
            set
            {
                T previous = list[index];
                list[index] = value;
                Raise(value, previous);
            }
        }

        public void Add(T item)
        {
            list.Add(item);
            Raise(item);
        }

        public void RemoveAt(int index)
        {
            T item = list[index];
            list.RemoveAt(index);
            Raise(item);
        }

        public void Clear()
        {
            list.Clear();
            Raise(default);
        }

        /// <summary>A copy of the current contents.</summary>
        public NativeArray<T> AsNativeArray() => new NativeArray<T>(list.ToArray(), Allocator.Temp);

        public void Dispose() { }

        public IEnumerator<T> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Raise(T value, T previous = default)
        {
            OnListChanged?.Invoke(new NetworkListEvent<T> { Value = value, PreviousValue = previous });
        }
    }
}
