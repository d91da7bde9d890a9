/*
 * Checks that Base64CodeHandle encodes UTF-8 text to a fixed Base64 string and decodes it back. It
 * also checks that input that isn't Base64 is returned unchanged instead of throwing.
 */
using soldera.largebatchmanage.common;
using Xunit;

namespace soldera.largebatchmanage.common.Tests
{
    public class Base64CodeHandleTests
    {
        [Fact]
        public void TextRoundTripsThroughUtf8Base64()
        {
            string encoded = Base64CodeHandle.EnDataBase64("解析 rule 42");

            Assert.Equal("6Kej5p6QIHJ1bGUgNDI=", encoded);
            Assert.Equal("解析 rule 42", Base64CodeHandle.DeCodeBase64new(65001, encoded));
        }

        [Fact]
        public void BadBase64ComesBackUnchanged()
        {
            Assert.Equal("not base64!", Base64CodeHandle.DeCodeBase64new(65001, "not base64!"));
        }
    }
}
