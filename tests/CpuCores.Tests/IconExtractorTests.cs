/*
 * Checks that IconExtractor.ExtractIconToCache writes a PNG for an existing executable and returns
 * its path, and that it returns an empty string when the source file does not exist.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CpuCores.Tests
{
    public class IconExtractorTests
    {
        [Fact]
        public void CachesAPngForAnExecutableAndNothingForAMissingFile()
        {
            string iconPath = IconExtractor.ExtractIconToCache(typeof(IconExtractor).Assembly.Location, "cpucores-test");

            Assert.True(File.Exists(iconPath));
            // The first four bytes must match the start of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(iconPath).Take(4));
            Assert.Equal("", IconExtractor.ExtractIconToCache("/no/such/file.exe", "missing"));
        }
    }
}
