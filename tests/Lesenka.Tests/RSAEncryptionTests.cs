using System;
using System.Security.Cryptography;
using Lesenka;
using Xunit;

public class RSAEncryptionTests
{
    [Fact]
    public void TextEncryptedWithThePrivateKeyIsReadWithThePublicOneAndNotWithAnother()
    {
        using (var service = new RSACryptoServiceProvider(1024))
        using (var other = new RSACryptoServiceProvider(1024))
        {
            // Longer than the 128 bytes of a 1024-bit key and with non-ASCII letters, so the round
            // trip covers both.
            var text = "api-key-" + new string('x', 150) + " ключ";
            var secret = TestKeys.EncryptWithPrivate(service.ExportParameters(true), text);
            using (var rsa = new RSAEncryption())
            {
                rsa.LoadPublicFromXml(service.ToXmlString(false));
                Assert.Equal(text, rsa.DecsryptionString(secret));
            }
            using (var rsa = new RSAEncryption())
            {
                rsa.LoadPublicFromXml(other.ToXmlString(false));
                // A public key from another pair fails with CryptographicException rather than
                // giving wrong text.
                Assert.Throws<CryptographicException>(() => rsa.DecsryptionString(secret));
            }
        }
    }
}
