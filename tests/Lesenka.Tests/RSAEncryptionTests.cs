using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Lesenka;
using Xunit;

public class RSAEncryptionTests
{
    // What the service does: PKCS#1 type 1 padding, then the private-key power, block by block.
    private static string EncryptWithPrivate(RSAParameters key, string text)
    {
        int size = key.Modulus.Length, chunk = size - 11;
        var n = Big(key.Modulus);
        var data = Encoding.UTF8.GetBytes(text);
        var sb = new System.Collections.Generic.List<byte>();
        for (int i = 0; i < data.Length; i += chunk)
        {
            var part = data.Skip(i).Take(chunk).ToArray();
            var block = new byte[] { 0, 1 }.Concat(Enumerable.Repeat((byte)0xFF, size - 3 - part.Length)).Concat(new byte[] { 0 }).Concat(part).ToArray();
            var c = BigInteger.ModPow(Big(block), Big(key.D), n).ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            sb.AddRange(new byte[size - c.Length].Concat(c));
        }
        return Convert.ToBase64String(sb.ToArray());
    }

    private static BigInteger Big(byte[] b) => new BigInteger(b.Reverse().Concat(new byte[] { 0 }).ToArray());

    [Fact]
    public void TextEncryptedWithThePrivateKeyIsReadWithThePublicOneAndNotWithAnother()
    {
        using (var service = new RSACryptoServiceProvider(1024))
        using (var other = new RSACryptoServiceProvider(1024))
        {
            var text = "api-key-" + new string('x', 150) + " ключ";
            var secret = EncryptWithPrivate(service.ExportParameters(true), text);
            using (var rsa = new RSAEncryption())
            {
                rsa.LoadPublicFromXml(service.ToXmlString(false));
                Assert.Equal(text, rsa.DecsryptionString(secret));
            }
            using (var rsa = new RSAEncryption())
            {
                rsa.LoadPublicFromXml(other.ToXmlString(false));
                Assert.Throws<CryptographicException>(() => rsa.DecsryptionString(secret));
            }
        }
    }
}
