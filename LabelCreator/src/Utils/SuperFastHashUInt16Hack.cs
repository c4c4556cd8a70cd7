/*
 * Computes a 32-bit hash of the first length bytes of data. Each whole 4-byte block is mixed as
 * two little-endian 16-bit words, and the one to three leftover bytes get their own step. A final
 * run of shifts then spreads every input bit across the result.
 */
namespace LabelCreator.Utils
{
    /// <summary>
    /// Paul Hsieh's SuperFastHash, reading the data as little-endian 16-bit words.
    /// </summary>
    public static class SuperFastHashUInt16Hack
    {
        public static uint Hash(byte[] data, int length)
        {
            unchecked
            {
                // The seed is the length. A null array or a non-positive length returns 0 before
                // any mixing, and length must not exceed data.Length.
                uint hash = (uint)length;
                if (length <= 0 || data == null)
                {
                    return 0;
                }

                // For length 7, one block covers bytes 0 to 3 and rem is 3, so bytes 4 and 5 form
                // one word and byte 6 is handled alone.
                int rem = length & 3;
                int i = 0;
                for (int blocks = length >> 2; blocks > 0; blocks--)
                {
                    hash += Get16Bits(data, i);
                    uint tmp = (Get16Bits(data, i + 2) << 11) ^ hash;
                    hash = (hash << 16) ^ tmp;
                    hash += hash >> 11;
                    i += 4;
                }

                switch (rem)
                {
                    case 3:
                        hash += Get16Bits(data, i);
                        hash ^= hash << 16;
                        // The lone byte is sign-extended through sbyte, so 0x80 adds 0xFFFFFF80
                        // before the shift; case 1 treats its byte the same way.
                        hash ^= (uint)((sbyte)data[i + 2]) << 18;
                        hash += hash >> 11;
                        break;
                    case 2:
                        hash += Get16Bits(data, i);
                        hash ^= hash << 11;
                        hash += hash >> 17;
                        break;
                    case 1:
                        hash += (uint)((sbyte)data[i]);
                        hash ^= hash << 10;
                        hash += hash >> 1;
                        break;
                }

                hash ^= hash << 3;
                hash += hash >> 5;
                hash ^= hash << 4;
                hash += hash >> 17;
                hash ^= hash << 25;
                hash += hash >> 6;

                return hash;
            }
        }

        /// <summary>
        /// Reads the byte at index as the low half, so bytes 0x34, 0x12 give 0x1234.
        /// </summary>
        private static uint Get16Bits(byte[] data, int index)
        {
            return (uint)(data[index] | (data[index + 1] << 8));
        }
    }
}
