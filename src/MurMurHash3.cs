/*
 * Computes a 32-bit MurmurHash3 (x86_32 variant) of a string's UTF-8 bytes or of a stream's
 * contents, with a fixed seed so equal inputs always give equal results across runs. The stream
 * overload reads four bytes at a time, mixes each block into the running hash, then folds in the
 * total length and finishes with an avalanche step.
 */
using System.Text;
using System.IO;

public static class MurMurHash3
    {
        private const uint seed = 144;
        public static int Hash(string value)
        {
            return Hash(new MemoryStream(Encoding.UTF8.GetBytes(value ?? string.Empty)));
        }
        public static int Hash(Stream stream)
        {
            uint hash = seed;
            uint tmpValue;
            uint length = 0;
 
            // Disposing the reader also closes the caller's stream, so that stream can't be reused
            // after hashing.
            using (var reader = new BinaryReader(stream))
            {
                var buffer = reader.ReadBytes(4);
                // ReadBytes returns fewer than four bytes only at the end of the stream, so the
                // one- to three-byte cases run at most once, as the tail, and an empty array ends
                // the loop.
                while (buffer.Length > 0)
                {
                    length += (uint)buffer.Length;
                    switch (buffer.Length)
                    {
                        case 4:
                            tmpValue = (uint)(buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
                            tmpValue *= 0xcc9e2d51;
                            tmpValue = rotl32(tmpValue, 15);
                            tmpValue *= 0x1b873593;
                            hash ^= tmpValue;
                            hash = rotl32(hash, 13);
                            unchecked { hash = hash * 5 + (uint)0xe6546b64; }
                            break;
 
                        case 3:
                            tmpValue = (uint)(buffer[0] | (buffer[1] << 8) | (buffer[2] << 16));
                            tmpValue *= 0xcc9e2d51;
                            tmpValue = rotl32(tmpValue, 15);
                            tmpValue *= 0x1b873593;
                            hash ^= tmpValue;
                            break;
 
                        case 2:
                            tmpValue = (uint)(buffer[0] | (buffer[1] << 8));
                            tmpValue *= 0xcc9e2d51;
                            tmpValue = rotl32(tmpValue, 15);
                            tmpValue *= 0x1b873593;
                            hash ^= tmpValue;
                            break;
 
                        case 1:
                            tmpValue = buffer[0];
                            tmpValue *= 0xcc9e2d51;
                            tmpValue = rotl32(tmpValue, 15);
                            tmpValue *= 0x1b873593;
                            hash ^= tmpValue;
                            break;
                    }
 
                    buffer = reader.ReadBytes(4);
                }
            }
 
            hash ^= length;
            hash = fmix(hash);
 
            // The cast keeps the bits as they are, so hashes with the top bit set come out
            // negative.
            return (int)hash;
        }
 
        private static uint rotl32(uint x, byte r)
        {
            // Rotates left by r bits; the callers pass 13 and 15, which keep both shift amounts
            // inside 1 to 31.
            return (x << r) | (x >> (32 - r));
        }
 
        private static uint fmix(uint h)
        {
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;
            return h;
        }
    }
