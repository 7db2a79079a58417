using ModelBrowser.Components;
using Xunit;

namespace ModelBrowser.Tests
{
    public class UtilsTests
    {
        [Theory]
        [InlineData("a", "YQ")]
        [InlineData("ab", "YWI")]
        [InlineData("ÿ?>", "w78_Pg")]
        public void Base64EncodeDropsPaddingAndIsUrlSafe_AndDecodeRestoresIt(string plain, string encoded)
        {
            Assert.Equal(encoded, Utils.Base64Encode(plain));
            Assert.Equal(plain, Utils.Base64Decode(encoded));
        }
    }
}
