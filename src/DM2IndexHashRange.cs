using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DM2WebLib
{
    /// <summary>
    /// Splits the signed 32-bit hash space into contiguous partitions and hashes keys with
    /// MurmurHash3, so each key can be assigned to a partition.
    /// </summary>
    public class DM2IndexHashRange
    {

        // MurmurHash3 (x86, 32-bit) helpers
        private static uint rotl32(uint x, sbyte r)
        {
            // Requires 0 < r < 32; r = 0 would shift by 32, which C# masks to 0.
            return (x << r) | (x >> (32 - r));
        }

        private static uint fmix32(uint h)
        {
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;
            return h;
        }

        /// <summary>
        /// MurmurHash3_x86_32 hash of the given bytes.
        /// </summary>
        /// <param name="data">Bytes of data to hash</param>
        /// <param name="len"></param>
        /// <param name="seed"></param>
        private static int MurmurHash3_x86_32(byte[] data, int len, uint seed)
        {
            // Reads 4-byte blocks with BitConverter, which follows machine byte order; the hash
            // matches the little-endian reference only on little-endian hosts.
            int nblocks = len / 4;
            uint h1 = seed;

            const uint c1 = 0xcc9e2d51;
            const uint c2 = 0x1b873593;

            //----------
            // body
            int i;
            for (i = 0; i < nblocks; i += 1)
            {
                var k1 = BitConverter.ToUInt32(data, i * 4);
                k1 *= c1;
                k1 = rotl32(k1, 15);
                k1 *= c2;

                h1 ^= k1;
                h1 = rotl32(h1, 13);
                h1 = h1 * 5 + 0xe6546b64;
            }

            //----------
            // tail
            i = nblocks * 4;
            uint k11 = 0;

            // The fall-through mixes the 1 to 3 leftover bytes in reference order, e.g. len 7 has
            // 3 tail bytes at offsets 4 to 6.
            switch (len & 3)
            {
                case 3:
                    k11 ^= (uint)data[i + 2] << 16;
                    goto case 2;
                case 2:
                    k11 ^= (uint)data[i + 1] << 8;
                    goto case 1;
                case 1:
                    k11 ^= data[i];

                    k11 *= c1;
                    k11 = rotl32(k11, 15);
                    k11 *= c2;

                    h1 ^= k11;
                    break;
            }

            //----------
            // finalization
            h1 ^= (uint)len;

            h1 = fmix32(h1);

            return (int)h1;
        }

        /// <summary>
        /// MurmurHash3_x86_32 hash of the ASCII bytes of the given key.
        /// </summary>
        public static int MurmurHash3_x86_32(string key, uint seed)
        {
            // Passes key.Length as the byte count. That is exact only because ASCII encoding gives
            // one byte per char, with non-ASCII chars becoming '?'.
            return MurmurHash3_x86_32(Encoding.ASCII.GetBytes(key), key.Length, seed);
        }

        /// <summary>
        /// Partitions range of numbers into partitioned ranges of numbers, and sprinkle their
        /// start- and end- ranges such that they're often as much as 1/16th of that dimension offset
        /// from a fractal-sized range partition-- in this case we are 2 ^ 16 based.
        ///
        /// Initially, it was 1/256th (2 ^ 8). But performance benchmarks showed this is the best tradeoff
        /// between performance and content redundancy, at 1/16 there is about 2% content redundancy.
        /// 
        /// range will be partitioned between [range.min, range.max], inclusive s
        /// </summary>
        /// <param name="partitions"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static List<Range> PartitionRange(int partitions, Range range = null)
        {
            // Returns null when max < min or partitions is 0. Negative partitions make the List
            // capacity throw.
            if (range == null)
            {
                range = new Range(int.MinValue, int.MaxValue);
            }
            var min = range.min;
            var max = range.max;

            if (max < min)
            {
                return null;
            }
            if (partitions == 0)
            {
                return null;
            }

            var range_length = ((long)max) - ((long)min);
            // Nominal width, e.g. 4 partitions over the full int range gives 4294967295 / 4 =
            // 1073741823.
            var fractal1 = Math.Max(1, range_length / partitions);
            var partitionedSet = new List<Range>(partitions);
            
            long start = min;
            long end = start;
            long effectiveMin = min;
            
            var twoPow16 = 1 << 16;
            var sprinkle_start = twoPow16 - 1;

            // Boundaries are snapped only when partitions are at least 2^20 wide, so snapping by
            // up to 2^16 moves a boundary by at most 1/16 of a partition.
            var shouldSprinkle = fractal1 >= twoPow16 * 16;

            while (end < max)
            {
                var nextEffectiveMin = effectiveMin + fractal1;
                end = nextEffectiveMin;
                // A snapped end always has its low 16 bits all ones, e.g. ...FFFF. The nearer
                // candidate is used, or the upper one if the lower would not pass start.
                if (shouldSprinkle && ((end & sprinkle_start) != sprinkle_start))
                {
                    // if end boundary of the partition doesn't seem to be at a sprinkled
                    // boundary, then we must find the nearest sprinkle and set the range end to that
                    var boundaryCandidate1 = ((end | sprinkle_start) - twoPow16);
                    var boundaryCandidate2 = (end | sprinkle_start);
                    if ((end - boundaryCandidate1) < (boundaryCandidate2 - end) && boundaryCandidate1 > start)
                    {
                        end = boundaryCandidate1;
                    }
                    else
                    {
                        end = boundaryCandidate2;
                    }
                }
                // The last partition always ends at max, so the ranges cover [min, max] with no
                // gaps and the count never exceeds partitions.
                if (partitionedSet.Count == partitions - 1)
                {
                    // This edge case can happen due to imprecision of generate fractal1
                    end = max;
                }
                partitionedSet.Add(new Range((int)start, (int)end));

                start = end + 1;
                // effectiveMin advances by the unsnapped width, so snapping error does not build
                // up across partitions.
                effectiveMin = nextEffectiveMin + 1;
            }
            // The measure that ranges here are optimized to is 2^16, or 65536.
            // This means that at some point, the range of numbers end up so small that we end up
            // gettiing a start end range within the very low 16 bits of this number. This has been found
            // to be a very precise way to de-duplicate the signature. Essentially, the final range ends at
            // max, but optimization is not needed for this case as the range is often already debloated
            // by this point since the range would have only sampled from < 2^16 different scenarios.

            return partitionedSet;
        }

        /// <summary>
        /// Returns each partition as "min-max" in lowercase hex from Range.ToString, matching what
        /// fromString parses.
        /// </summary>
        public static List<string> GetPartitions(int nPartitions)
        {
            if (nPartitions == 0)
            {
                return null;
            }

            var partitionedList = DM2IndexHashRange.PartitionRange(nPartitions);
            var ret = new List<string>(nPartitions);
            foreach (var range in partitionedList)
            {
                ret.Add(range.ToString());
            }
            return ret;
        }

        public class Range
        {
            public int min;
            public int max;

            public Range(int min, int max)
            {
                this.min = min;
                this.max = max;
            }

            /// <summary>
            /// Splitting at the first '-' needs non-negative hex on both sides, as ToString writes
            /// negatives as two's complement, e.g. "80000000". The long-to-int cast maps that back
            /// to int.MinValue.
            /// </summary>
            public static Range fromString(string range)
            {
                var pivot = range.IndexOf('-');
                var startStr = range.Substring(0, pivot);
                var endStr = range.Substring(pivot + 1);
                long start = 0;
                long end = 0;

                start = Convert.ToInt64(startStr, 16);
                end = Convert.ToInt64(endStr, 16);

                return new Range((int)start, (int)end);
            }

            /// <summary>
            /// the whole point of DM2 indexhashrange... hash within
            /// this range?
            /// </summary>
            public bool includes(int hash)
            {
                return hash >= min && hash <= max;
            }

            public override string ToString()
            {
                return min.ToString("x") + "-" + max.ToString("x");
            }        
        }
    }
}
