using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Lesenka;

/// <summary>Keys as the service hands them out on activation.</summary>
public static class TestKeys
{
    /// <summary>Sets MyProg.SettingKey as the key activation does: the service's public key, the API keys encrypted with its private key, the secrets.</summary>
    public static void Activate()
    {
        using (var service = new RSACryptoServiceProvider(1024))
        {
            var data = MyProg.SettingKey.Data;
            data.Key_Public = service.ToXmlString(false);
            data.keyApiCryptRSABinance = EncryptWithPrivate(service.ExportParameters(true), "api-key");
            data.YOURSECRETCrypt_Binance = "api-secret";
            data.keyApiCryptRSAHitBtc = data.keyApiCryptRSABinance;
            data.YOURSECRETCrypt_HitBtc = "api-secret";
        }
    }

    // What the service does: PKCS#1 type 1 padding, then the private-key power, block by block.
    public static string EncryptWithPrivate(RSAParameters key, string text)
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
}
