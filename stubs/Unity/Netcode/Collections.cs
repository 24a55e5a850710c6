// Stand-in for Unity.Collections: Allocator, FixedString64Bytes (61 UTF-8 bytes, unmanaged) and NativeArray.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Unity.Collections
{
    public enum Allocator { Temp }

    [InlineArray(62)]
    internal struct FixedBytes62
    {
        private byte element;
    }

    public struct FixedString64Bytes
    {
        public const int UTF8MaxLengthInBytes = 61;

        private ushort utf8LengthInBytes;
        private FixedBytes62 bytes;

        public FixedString64Bytes(string source)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(source ?? "");
            if (utf8.Length > UTF8MaxLengthInBytes)
                throw new ArgumentException($"String of {utf8.Length} UTF-8 bytes does not fit in FixedString64Bytes.");
            utf8LengthInBytes = (ushort)utf8.Length;
            bytes = default;
            utf8.CopyTo((Span<byte>)bytes);
        }

        public override string ToString() => Encoding.UTF8.GetString(((ReadOnlySpan<byte>)bytes)[..utf8LengthInBytes]);

        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes(s);
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private T[] array;

        /// <summary>
        /// The allocator is ignored: the elements live in a managed copy of the array instead of in
        /// memory allocated by the Collections package.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator) { this.array = (T[])array.Clone(); }

        public void Dispose() { array = null; }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)array).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
