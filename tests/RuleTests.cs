using UpdateBot2.DownloadSource;
using Xunit;

namespace UpdateBot2.Tests
{
    public class RuleTests
    {
        [Fact]
        public void VersionsCompareSlotBySlotWithMissingSlotsAsZero()
        {
            Assert.Equal(0, new Version("1.2").CompareTo(new Version("1.2.0")));
            Assert.True(new Version("1.2").CompareTo(new Version("1.2.1")) < 0);
            Assert.True(new Version("1.10").CompareTo(new Version("1.9")) > 0);
            // Trailing letters in a slot still leave it comparing above 2.
            Assert.True(new Version("3beta.1").CompareTo(new Version("2.9")) > 0);
        }

        [Fact]
        public void VersionsWithNonAsciiNumeralsCompareWithoutThrowing()
        {
            // Slots of non-ASCII digits count as zero: superscript two equals 0, and Arabic-Indic
            // three falls below 1.
            Assert.Equal(0, new Version("1.\u00b2").CompareTo(new Version("1.0")));
            Assert.True(new Version("1.\u0663").CompareTo(new Version("1.1")) < 0);
        }

        [Fact]
        public void ExtractVersionFromStringTakesTheFirstDottedNumber()
        {
            Assert.Equal("45.0.2", Version.ExtractVersionFromString("Firefox 45.0.2 Beta 3.1").ToString());
            // A string without any dotted number gives 0.0 rather than null or an exception.
            Assert.Equal(0, Version.ExtractVersionFromString("Firefox").CompareTo(new Version("0.0")));
        }

        [Fact]
        public void BytesToStringGivesAHumanSize()
        {
            Assert.Equal("512 B", DownloadServer.BytesToString(512));
            // 1536 = 1.5 × 1024.
            Assert.Equal("1.5 KB", DownloadServer.BytesToString(1536));
            Assert.Equal("3.2 MB", DownloadServer.BytesToString(3355443));
        }
    }
}
