// Stand-in for Windows.Security.Cryptography (CryptographicBuffer) and
// Windows.Security.Cryptography.Core (HashAlgorithmProvider, CryptographicHash) over
// System.Security.Cryptography's IncrementalHash.
using System;
using System.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value)
        {
            return new ArrayBuffer((byte[])value.Clone());
        }

        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = buffer == null ? null : (byte[])ArrayBuffer.Bytes(buffer).Clone();
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Md5 { get { return "MD5"; } }
    }

    public sealed class HashAlgorithmProvider
    {
        private readonly string algorithm;

        private HashAlgorithmProvider(string algorithm) { this.algorithm = algorithm; }

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            return new HashAlgorithmProvider(algorithm);
        }

        public CryptographicHash CreateHash()
        {
            return new CryptographicHash(IncrementalHash.CreateHash(new HashAlgorithmName(algorithm)));
        }
    }

    public sealed class CryptographicHash
    {
        private readonly IncrementalHash hash;

        internal CryptographicHash(IncrementalHash hash) { this.hash = hash; }

        public void Append(IBuffer data)
        {
            // Append casts the buffer to this stub's ArrayBuffer, so any other IBuffer throws
            // InvalidCastException, while the Windows Runtime accepts any IBuffer.
            hash.AppendData(ArrayBuffer.Bytes(data));
        }

        /// <summary>The hash of all data appended so far; the hash starts again empty.</summary>
        public IBuffer GetValueAndReset()
        {
            return new ArrayBuffer(hash.GetHashAndReset());
        }
    }
}
