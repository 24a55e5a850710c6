// Stand-in for Unity Netcode: INetworkSerializable, BufferSerializer and FastBufferWriter/Reader (real bytes).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Netcode
{
    /// <summary>
    /// Mirrors Netcode's serializer round trip over real bytes, but the allocator arguments are
    /// ignored and Dispose does nothing because buffers are managed arrays, and SerializeValue has
    /// only the unmanaged-value overload, lacking Netcode's string and array forms.
    /// </summary>
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        FastBufferReader GetFastBufferReader();
        FastBufferWriter GetFastBufferWriter();
    }

    public struct BufferSerializerWriter : IReaderWriter
    {
        private readonly FastBufferWriter writer;
        public BufferSerializerWriter(FastBufferWriter writer) { this.writer = writer; }
        public bool IsReader => false;
        public bool IsWriter => true;
        public FastBufferReader GetFastBufferReader() => throw new InvalidOperationException("Cannot read from a writer.");
        public FastBufferWriter GetFastBufferWriter() => writer;
    }

    public struct BufferSerializerReader : IReaderWriter
    {
        private readonly FastBufferReader reader;
        public BufferSerializerReader(FastBufferReader reader) { this.reader = reader; }
        public bool IsReader => true;
        public bool IsWriter => false;
        public FastBufferReader GetFastBufferReader() => reader;
        public FastBufferWriter GetFastBufferWriter() => throw new InvalidOperationException("Cannot write to a reader.");
    }

    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private readonly TReaderWriter impl;

        public BufferSerializer(TReaderWriter impl) { this.impl = impl; }

        public bool IsReader => impl.IsReader;
        public bool IsWriter => impl.IsWriter;
        public FastBufferReader GetFastBufferReader() => impl.GetFastBufferReader();
        public FastBufferWriter GetFastBufferWriter() => impl.GetFastBufferWriter();

        public void SerializeValue<T>(ref T value) where T : unmanaged
        {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value);
            else GetFastBufferWriter().WriteValueSafe(value);
        }
    }

    public sealed class FastBufferWriter : IDisposable
    {
        private byte[] buffer;
        private readonly int maxCapacity;

        /// <summary>The buffer grows up to maxSize; a maxSize below size means it cannot grow.</summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            buffer = new byte[size];
            maxCapacity = Math.Max(size, maxSize);
        }

        public int Length { get; private set; }

        public byte[] ToArray() => buffer.AsSpan(0, Length).ToArray();
        public void Dispose() { }

        private Span<byte> Reserve(int size)
        {
            if (Length + size > buffer.Length)
            {
                if (Length + size > maxCapacity)
                    throw new OverflowException("Writing past the end of the buffer");
                Array.Resize(ref buffer, Math.Min(maxCapacity, Math.Max(Length + size, buffer.Length * 2)));
            }
            Span<byte> span = buffer.AsSpan(Length, size);
            Length += size;
            return span;
        }

        public void WriteValueSafe<T>(in T value) where T : unmanaged
        {
            // An unmanaged struct that is also INetworkSerializable is written through its NetworkSerialize.
            if (value is INetworkSerializable serializable)
            {
                serializable.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(this)));
                return;
            }
            MemoryMarshal.Write(Reserve(Unsafe.SizeOf<T>()), in value);
        }
    }

    public sealed class FastBufferReader : IDisposable
    {
        private readonly byte[] data;

        public FastBufferReader(byte[] buffer, Allocator allocator, int length = -1, int offset = 0)
        {
            data = buffer.AsSpan(offset, length < 0 ? buffer.Length - offset : length).ToArray();
        }

        public int Position { get; private set; }

        public void Dispose() { }

        private ReadOnlySpan<byte> Take(int size)
        {
            if (size < 0 || Position + size > data.Length)
                throw new OverflowException("Reading past the end of the buffer");
            ReadOnlySpan<byte> span = data.AsSpan(Position, size);
            Position += size;
            return span;
        }

        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            value = new T();
            if (value is INetworkSerializable)
            {
                object boxed = value;
                ((INetworkSerializable)boxed).NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(this)));
                value = (T)boxed;
                return;
            }
            value = MemoryMarshal.Read<T>(Take(Unsafe.SizeOf<T>()));
        }
    }
}
