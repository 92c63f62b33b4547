/*
 * Calls Form1's two AES string codecs directly, without a process or a form. Decoding must return
 * the original text, and it must return an empty string for a wrong key pair, a truncated or empty
 * input, or a timeout token more than a minute old.
 */
using EllaLio;
using Xunit;

namespace MitaNex.Tests
{
    public class EncodingTests
    {
        [Fact]
        public void NormalTextRoundTripsAndDamagedGivesEmpty()
        {
            string text = "Local/115/國中/國文/電子書/國中國文一上.zip";
            string coded = Form1.aesEncrypt_normal(text, "<APPINI_KEY>", "<APPINI_IV>");
            Assert.NotEqual(text, coded);
            Assert.Equal(text, Form1.aesDecrypt_normal(coded, "<APPINI_KEY>", "<APPINI_IV>"));
            Assert.Equal("", Form1.aesDecrypt_normal(coded, "<DLINI_KEY>", "<DLINI_IV>"));
            // Only the first 20 characters are kept, which cannot decode.
            Assert.Equal("", Form1.aesDecrypt_normal(coded.Substring(0, 20), "<APPINI_KEY>", "<APPINI_IV>"));
            Assert.Equal("", Form1.aesDecrypt_normal("", "<APPINI_KEY>", "<APPINI_IV>"));
        }

        [Fact]
        public void TimeoutTokenHoldsForItsMinuteOnly()
        {
            string text = "KNSHEDISC03/a.zip,/tmp/a.zip,0,0,0.tmp";
            string token = Form1.aesEncrypt_timeout(text, "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>");
            Assert.Equal(text, Form1.aesDecrypt_timeout(token, "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>"));
            // Remove(9, 4) cuts four characters out of the token's middle.
            Assert.Equal("", Form1.aesDecrypt_timeout(token.Remove(9, 4), "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>"));
            // Expired sleeps until 62 s after the fixture made its token, then returns that token.
            Assert.Equal("", Form1.aesDecrypt_timeout(App.Expired(), "<DOWNLOAD_KEY>", "<DOWNLOAD_IV>"));
        }
    }
}
