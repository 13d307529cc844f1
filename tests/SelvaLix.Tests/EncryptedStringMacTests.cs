/*
 * Checks that text with umlauts comes back unchanged after EncryptedStringMac encryption and
 * decryption with one password.
 */
using SelvaLix.service;
using Xunit;

namespace SelvaLix.Tests
{
    public class EncryptedStringMacTests
    {
        [Fact]
        public void TextWithUmlautsIsDecryptedAsEncrypted()
        {
            string encrypted = EncryptedStringMac.EncryptString("Müller, Größe", "pass");
            Assert.Equal("Müller, Größe", EncryptedStringMac.DecryptString(encrypted, "pass"));
        }
    }
}
