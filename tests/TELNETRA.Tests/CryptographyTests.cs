/*
 * Checks that Cryptography's Encrypt and Decrypt, and its WebEncrypt and WebDecrypt, give a string
 * back under the same key, that another key does not, and that empty text or key is refused with
 * ArgumentNullException.
 */
using System;
using System.Security.Cryptography;
using TELNETRA.ZENDELIA.Security;
using Xunit;

namespace TELNETRA.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void DecryptWithTheSameKeyGivesTheTextBack()
        {
            var cipher = Cryptography.Encrypt("<project name=\"a\"/>", "key one");
            Assert.Equal("<project name=\"a\"/>", Cryptography.Decrypt(cipher, "key one"));
        }

        [Fact]
        public void DecryptWithAnotherKeyDoesNotGiveTheTextBack()
        {
            var cipher = Cryptography.Encrypt("secret text", "key one");
            string back = null;
            // A wrong key may throw or yield other text; either passes, so the exception is
            // swallowed and back stays null.
            try { back = Cryptography.Decrypt(cipher, "key two"); }
            catch (CryptographicException) { }
            Assert.NotEqual("secret text", back);
        }

        [Fact]
        public void WebDecryptGivesBackWhatWebEncryptMade()
        {
            var cipher = Cryptography.WebEncrypt("<project name=\"a\"/>", "key one");
            Assert.Equal("<project name=\"a\"/>", Cryptography.WebDecrypt(cipher, "key one"));
        }

        [Fact]
        public void EmptyTextOrKeyIsRefused()
        {
            Assert.Throws<ArgumentNullException>(() => Cryptography.Encrypt("", "key"));
            Assert.Throws<ArgumentNullException>(() => Cryptography.Encrypt("text", ""));
            Assert.Throws<ArgumentNullException>(() => Cryptography.Decrypt("", "key"));
            Assert.Throws<ArgumentNullException>(() => Cryptography.Decrypt("dGV4dA==", null));
        }
    }
}
