/*
 * xUnit tests of DM2WebLib's hash partitioning, its JSON helpers, hashing, GUID and password
 * encoding, and the lookups in dmConf, DefaultFacetRange and ReflectionUtil. JsonSample and
 * DescribedEnum are fixtures for these tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace DM2WebLib.Tests
{
    /// <summary>
    /// The expected JSON for this fixture lists Name before Count.
    /// </summary>
    [DataContract]
    public class JsonSample
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public int Count { get; set; }
    }

    /// <summary>
    /// First has a Description attribute and Second has none, so both the found case and the null
    /// case are tested.
    /// </summary>
    public enum DescribedEnum
    {
        [Description("The first")] First,
        Second
    }

    public class HashRangeTests
    {
        [Fact]
        public void MurmurHashMatchesTheReferenceValues()
        {
            // MurmurHash3 x86_32 with seed 0 gives 0 for an empty string.
            Assert.Equal(0, DM2IndexHashRange.MurmurHash3_x86_32("", 0));
            Assert.Equal(unchecked((int)0x248bfa47), DM2IndexHashRange.MurmurHash3_x86_32("hello", 0));
            Assert.Equal(unchecked((int)0x2e4ff723), DM2IndexHashRange.MurmurHash3_x86_32("The quick brown fox jumps over the lazy dog", 0));
        }

        [Fact]
        public void GetPartitionsCoversTheIntRangeWithoutGapOrOverlap()
        {
            List<string> parts = DM2IndexHashRange.GetPartitions(4);

            Assert.Equal(4, parts.Count);
            // Bounds are printed as hex bit patterns. 0x80000000 is int.MinValue, and each of the
            // four parts spans 2^32 / 4 = 0x40000000 values, so the first part ends at 0xbfffffff.
            Assert.Equal("80000000-bfffffff", parts[0]);
            var ranges = parts.Select(DM2IndexHashRange.Range.fromString).ToList();
            Assert.Equal(int.MinValue, ranges[0].min);
            Assert.Equal(int.MaxValue, ranges[3].max);
            for (int i = 1; i < ranges.Count; i++)
            {
                // The cast to long keeps max + 1 from wrapping. Each range starts one past the end
                // of the one before.
                Assert.Equal((long)ranges[i - 1].max + 1, ranges[i].min);
            }
        }

        [Fact]
        public void PartitionRangeSplitsASmallRangeAndRejectsBadInput()
        {
            // The nine values 0 to 8 split into three ranges of three values each.
            var parts = DM2IndexHashRange.PartitionRange(3, new DM2IndexHashRange.Range(0, 8));
            Assert.Equal(new[] { "0-2", "3-5", "6-8" }, parts.Select(p => p.ToString()));

            // A range whose min is above its max gives null, and so does a count of zero, for both
            // PartitionRange and GetPartitions.
            Assert.Null(DM2IndexHashRange.PartitionRange(2, new DM2IndexHashRange.Range(5, 4)));
            Assert.Null(DM2IndexHashRange.PartitionRange(0));
            Assert.Null(DM2IndexHashRange.GetPartitions(0));
        }

        [Fact]
        public void RangeRoundTripsThroughItsStringAndIncludesBothEnds()
        {
            // A negative min and a max above 16 bits survive the string round trip. includes is
            // true at both ends and false one step past each.
            var range = new DM2IndexHashRange.Range(-5, 70000);
            var back = DM2IndexHashRange.Range.fromString(range.ToString());

            Assert.Equal(-5, back.min);
            Assert.Equal(70000, back.max);
            Assert.True(back.includes(-5));
            Assert.True(back.includes(70000));
            Assert.False(back.includes(-6));
            Assert.False(back.includes(70001));
        }
    }

    public class JsonTests
    {
        [Fact]
        public void SerializeJsonAndDeSerializeJsonFallBackOnBadInput()
        {
            // Null serializes to an empty string. Malformed JSON deserializes to null rather than
            // throwing, and a missing member is simply left unset.
            Assert.Equal("", JsonHelper.SerializeJson(null));
            Assert.Equal("{\"Name\":\"a\",\"Count\":2}", JsonHelper.SerializeJson(new JsonSample { Name = "a", Count = 2 }));
            Assert.Null(JsonHelper.DeSerializeJson<JsonSample>("{not json"));
            Assert.Equal(3, JsonHelper.DeSerializeJson<JsonSample>("{\"Count\":3}").Count);
        }

        [Fact]
        public void SerializeThenDeserializeGivesTheObjectBack()
        {
            string json = JsonHelper.Serialize(new JsonSample { Name = "b", Count = 7 });
            JsonSample back = JsonHelper.Deserialize<JsonSample>(json);

            Assert.Equal("b", back.Name);
            Assert.Equal(7, back.Count);
        }

        [Fact]
        public void JsonStructureNestsDictionariesAndInsertsRawJson()
        {
            var structure = new JsonStructure();
            // Nested dictionaries, whether their values are objects or strings, become nested JSON
            // objects. Strings in a List are inserted as raw JSON, so "{\"x\":1}" becomes an
            // object and "2" a number. Fields keep the order they were added in.
            structure.AddFields("outer", new Dictionary<string, object>
            {
                { "inner", new Dictionary<string, object> { { "n", 1 } } },
                { "map", new Dictionary<string, string> { { "k", "v" } } },
                { "raw", new List<string> { "{\"x\":1}", "2" } }
            });
            structure.AddFields("name", "value");
            Assert.Equal("{\"outer\":{\"inner\":{\"n\":1},\"map\":{\"k\":\"v\"},\"raw\":[{\"x\":1},2]},\"name\":\"value\"}", structure.ToString());

            // BuildStructure replaces the fields added earlier instead of adding to them.
            structure.BuildStructure(new Dictionary<string, object> { { "only", true } });
            Assert.Equal("{\"only\":true}", structure.ToString());
        }
    }

    public class UtilityTests
    {
        [Fact]
        public void Sha256HashIsUpperCaseHex()
        {
            // The digest is printed in uppercase hex. The overload that takes a SHA256 instance
            // gives the same result.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", CryptographyUtil.GetSha256Hash("abc"));
            using (SHA256 sha = SHA256.Create())
            {
                Assert.Equal(CryptographyUtil.GetSha256Hash("abc"), CryptographyUtil.GetSha256Hash("abc", sha));
            }
        }

        [Fact]
        public void TurboGuidIsTheMd5OfItsInputs()
        {
            string expected;
            using (MD5 md5 = MD5.Create())
            {
                // The expected GUID is the lowercase hex MD5 of the UTF-8 bytes of the three
                // inputs joined by colons, so changing one number changes it.
                expected = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("g:100:2048")).Select(b => b.ToString("x2")));
            }
            Assert.Equal(expected, Utilities.GenerateturboGUID("g", 100, 2048));
            Assert.NotEqual(expected, Utilities.GenerateturboGUID("g", 101, 2048));
            // The hex string has two lowercase digits for each byte, so 0x0A gives "0a".
            Assert.Equal("0aff", Utilities.ByteArrayToHexString(new byte[] { 0x0A, 0xFF }));
        }

        [Fact]
        public void EncodePassAndDecodePassAreBase64()
        {
            // encodePass gives plain Base64 and keeps null as null, while decodePass turns null
            // into "". Invalid input must throw exactly Exception, since Assert.Throws doesn't
            // accept a subtype.
            Assert.Equal("YWJj", dmConf.encodePass("abc"));
            Assert.Equal("abc", dmConf.decodePass("YWJj"));
            Assert.Null(dmConf.encodePass(null));
            Assert.Equal("", dmConf.encodePass(""));
            Assert.Equal("", dmConf.decodePass(null));
            Assert.Equal("", dmConf.decodePass(""));
            Assert.Throws<Exception>(() => dmConf.decodePass("not base64!"));
        }

        [Fact]
        public void LanguageExtensionAndInvalidPathChars()
        {
            // The language lookup is case-sensitive: "FRENCH" maps to "fra" and "French" gives
            // null.
            Assert.Equal("fra", dmConf.GetLanguageExtension("FRENCH"));
            Assert.Null(dmConf.GetLanguageExtension("French"));

            // '*' and '?' count as invalid path characters while '/' doesn't. Null gives false
            // instead of throwing.
            Assert.True(dmConf.containsInvalidPathChar("/data/*.log"));
            Assert.True(dmConf.containsInvalidPathChar("/data/a?.log"));
            Assert.False(dmConf.containsInvalidPathChar("/data/a.log"));
            Assert.False(dmConf.containsInvalidPathChar(null));
        }

        [Fact]
        public void DefaultFacetRangesFollowTodayAndTheSizeBuckets()
        {
            // The ranges are relative to DateTime.Today. RANGE1 is yesterday up to one second
            // before midnight, and RANGE2 runs from six days back to the last second of today.
            // RANGE5 starts at 1970-01-01 and ends one second before RANGE4 starts, today minus
            // 364 days.
            DateTime today = DateTime.Today;
            Assert.Equal(new[] { today.AddDays(-1), today.AddSeconds(-1) }, DefaultFacetRange.MTM_RANGE1);
            Assert.Equal(new[] { today.AddDays(-6), today.AddDays(1).AddSeconds(-1) }, DefaultFacetRange.MTM_RANGE2);
            Assert.Equal(today.AddDays(-29), DefaultFacetRange.MTM_RANGE3[0]);
            Assert.Equal(today.AddDays(-364), DefaultFacetRange.MTM_RANGE4[0]);
            Assert.Equal(new DateTime(1970, 1, 1), DefaultFacetRange.MTM_RANGE5[0]);
            Assert.Equal(today.AddDays(-364).AddSeconds(-1), DefaultFacetRange.MTM_RANGE5[1]);

            // The bounds are multiples of 1048576 = 2^20, breaking at 1, 5 and 10 times that. The
            // last range ends at 9007199254740992 = 2^53.
            Assert.Equal(new[] { "0", "1048576" }, DefaultFacetRange.SIZE_RANGE1);
            Assert.Equal(new[] { "1048576", "5242880" }, DefaultFacetRange.SIZE_RANGE2);
            Assert.Equal(new[] { "5242880", "10485760" }, DefaultFacetRange.SIZE_RANGE3);
            Assert.Equal(new[] { "10485760", "9007199254740992" }, DefaultFacetRange.SIZE_RANGE4);
        }

        [Fact]
        public void DescriptionAndReflectionLookups()
        {
            // An enum member without a Description attribute gives null.
            Assert.Equal("The first", DescribedEnum.First.Description());
            Assert.Null(DescribedEnum.Second.Description());

            // A type is found by its full name, and an unknown name gives null instead of
            // throwing.
            Assert.Equal(typeof(JsonSample), ReflectionUtil.GetType("DM2WebLib.Tests.JsonSample"));
            Assert.Null(ReflectionUtil.GetType("DM2WebLib.NoSuchType"));
        }
    }
}
