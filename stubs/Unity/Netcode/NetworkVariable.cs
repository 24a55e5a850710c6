// Stand-in for Unity Netcode: NetworkVariable and NetworkList (one process: every change is seen at once).
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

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
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public NetworkVariableReadPermission ReadPerm { get; }
        public NetworkVariableWritePermission WritePerm { get; }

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

    public struct NetworkListEvent<T>
    {
        public enum EventType { Add, Insert, Remove, RemoveAt, Value, Clear, Full }

        public EventType Type;
        public T Value;
        public T PreviousValue;
        public int Index;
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
                Raise(NetworkListEvent<T>.EventType.Value, value, index, previous);
            }
        }

        public void Add(T item)
        {
            list.Add(item);
            Raise(NetworkListEvent<T>.EventType.Add, item, list.Count - 1);
        }

        public void Insert(int index, T item)
        {
            list.Insert(index, item);
            Raise(NetworkListEvent<T>.EventType.Insert, item, index);
        }

        public bool Remove(T item)
        {
            int index = list.IndexOf(item);
            if (index < 0) return false;
            list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.Remove, item, index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = list[index];
            list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.RemoveAt, item, index);
        }

        public void Clear()
        {
            list.Clear();
            Raise(NetworkListEvent<T>.EventType.Clear, default, 0);
        }

        public bool Contains(T item) => list.Contains(item);
        public int IndexOf(T item) => list.IndexOf(item);

        /// <summary>A copy of the current contents.</summary>
        public NativeArray<T> AsNativeArray() => new NativeArray<T>(list.ToArray(), Allocator.Temp);

        public void Dispose() { }

        public IEnumerator<T> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Raise(NetworkListEvent<T>.EventType type, T value, int index, T previous = default)
        {
            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Value = value, Index = index, PreviousValue = previous });
        }
    }
}
