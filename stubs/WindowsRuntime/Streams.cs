// Stand-in for Windows.Storage.Streams: IBuffer over a byte array, the input/output stream
// interfaces over a .NET Stream, DataReader (loads from an input stream or reads a buffer) and
// DataWriter (collects bytes into a buffer). Only the members the code calls.
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public enum InputStreamOptions { None = 0, Partial = 1 }

    public enum UnicodeEncoding { Utf8 = 0 }

    public interface IBuffer
    {
        uint Length { get; }
    }

    public interface IInputStream { }

    public interface IOutputStream
    {
        /// <summary>Writes the whole buffer; the result is the number of bytes written.</summary>
        IAsyncOperation<uint> WriteAsync(IBuffer buffer);
    }

    internal sealed class ArrayBuffer : IBuffer
    {
        internal readonly byte[] Data;
        internal ArrayBuffer(byte[] data) { Data = data; }
        public uint Length { get { return (uint)Data.Length; } }
        internal static byte[] Bytes(IBuffer buffer) { return ((ArrayBuffer)buffer).Data; }
    }

    /// <summary>Input side of a .NET stream that may be swapped (a socket's stream after TLS).</summary>
    internal sealed class StreamInput : IInputStream
    {
        private readonly Func<Stream> stream;
        internal StreamInput(Func<Stream> stream) { this.stream = stream; }
        internal Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            return stream().ReadAsync(buffer, offset, count, token);
        }
    }

    internal sealed class StreamOutput : IOutputStream
    {
        private readonly Func<Stream> stream;
        internal StreamOutput(Func<Stream> stream) { this.stream = stream; }
        public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
        {
            byte[] data = ArrayBuffer.Bytes(buffer);
            return AsyncInfo.Run(async token =>
            {
                Stream target = stream();
                await target.WriteAsync(data, 0, data.Length, token);
                await target.FlushAsync(token);
                return (uint)data.Length;
            });
        }
    }

    public sealed class DataReader : IDisposable
    {
        private StreamInput input;
        private byte[] data = new byte[0];
        private int start, end;

        public DataReader(IInputStream inputStream) { input = (StreamInput)inputStream; }

        public InputStreamOptions InputStreamOptions { get; set; }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            DataReader reader = new DataReader(null);
            reader.data = (byte[])ArrayBuffer.Bytes(buffer).Clone();
            reader.end = reader.data.Length;
            return reader;
        }

        /// <summary>
        /// Reads up to count bytes from the stream into the reader; with Partial it completes as soon
        /// as some bytes have come. The result is the number of bytes loaded, 0 at the end of the stream.
        /// </summary>
        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            return AsyncInfo.Run(async token =>
            {
                if (input == null)
                    throw new InvalidOperationException("The reader has no stream to load from.");
                if (data.Length - end < count)
                {
                    byte[] larger = new byte[end - start + (int)count];
                    Buffer.BlockCopy(data, start, larger, 0, end - start);
                    end -= start;
                    start = 0;
                    data = larger;
                }
                int loaded = 0;
                while (loaded < count)
                {
                    int n = await input.ReadAsync(data, end, (int)count - loaded, token);
                    if (n == 0)
                        break;
                    end += n;
                    loaded += n;
                    if (InputStreamOptions == InputStreamOptions.Partial)
                        break;
                }
                return (uint)loaded;
            });
        }

        /// <summary>Fills value with the next value.Length loaded bytes.</summary>
        public void ReadBytes(byte[] value)
        {
            if (value.Length > end - start)
                throw new InvalidOperationException("The operation attempted to access data outside the valid range");
            Buffer.BlockCopy(data, start, value, 0, value.Length);
            start += value.Length;
        }

        /// <summary>Hands the stream back, so that another reader can read it.</summary>
        public IInputStream DetachStream()
        {
            IInputStream stream = input;
            input = null;
            return stream;
        }

        public void Dispose()
        {
            input = null;
            data = new byte[0];
            start = end = 0;
        }
    }

    public sealed class DataWriter
    {
        private MemoryStream written = new MemoryStream();

        public void WriteBytes(byte[] value)
        {
            written.Write(value, 0, value.Length);
        }

        /// <summary>The bytes written so far; the writer starts empty again.</summary>
        public IBuffer DetachBuffer()
        {
            IBuffer buffer = new ArrayBuffer(written.ToArray());
            written = new MemoryStream();
            return buffer;
        }
    }
}
