// Stand-in for the Standart.Hash.xxHash package (not served here), written from Jalveren's calls:
// xxHash64.ComputeHash hands on to System.IO.Hashing's XxHash64.
using System;
using System.IO.Hashing;

namespace Standart.Hash.xxHash
{
    public static class xxHash64
    {
        /// <summary>
        /// The 64-bit xxHash of the first length bytes (all of them when length is left out).
        /// </summary>
        public static ulong ComputeHash(byte[] data, int length = -1, ulong seed = 0)
        {
            return XxHash64.HashToUInt64(new ReadOnlySpan<byte>(data, 0, length < 0 ? data.Length : length), (long)seed);
        }
    }
}
