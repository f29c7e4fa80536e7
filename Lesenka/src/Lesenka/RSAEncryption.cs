using System;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace Lesenka
{
    /// <summary>
    /// Reads texts that the service encrypted with its private RSA key, using the public key it
    /// handed out (its XML form: Modulus and Exponent). The text is base64 of one or more blocks of
    /// the key's size, each PKCS#1 v1.5 padded (type 1); the blocks' data together is UTF-8.
    /// </summary>
    public class RSAEncryption : IDisposable
    {
        private BigInteger _modulus;
        private BigInteger _exponent;
        private int _blockSize;

        public void LoadPublicFromXml(string xml)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xml);
                var p = rsa.ExportParameters(false);
                _blockSize = p.Modulus.Length;
                _modulus = FromBigEndian(p.Modulus);
                _exponent = FromBigEndian(p.Exponent);
            }
        }

        /// <summary>
        /// Throws CryptographicException when the text was not encrypted with the matching private key.
        /// </summary>
        public string DecsryptionString(string s)
        {
            var data = Convert.FromBase64String(s);
            if (_blockSize == 0 || data.Length == 0 || data.Length % _blockSize != 0)
                throw new CryptographicException("The text does not fit the public key");
            var result = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < data.Length; i += _blockSize)
            {
                var block = ToBigEndian(BigInteger.ModPow(FromBigEndian(data.Skip(i).Take(_blockSize).ToArray()), _exponent, _modulus), _blockSize);
                // 00 01 FF..FF 00 data
                int sep = Array.IndexOf(block, (byte)0, 2);
                if (block[0] != 0 || block[1] != 1 || sep < 10 || block.Skip(2).Take(sep - 2).Any(b => b != 0xFF))
                    throw new CryptographicException("The text was not encrypted with the matching private key");
                result.AddRange(block.Skip(sep + 1));
            }
            return Encoding.UTF8.GetString(result.ToArray());
        }

        private static BigInteger FromBigEndian(byte[] bytes)
        {
            return new BigInteger(bytes.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        private static byte[] ToBigEndian(BigInteger value, int size)
        {
            var bytes = value.ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            return bytes.Length >= size ? bytes : new byte[size - bytes.Length].Concat(bytes).ToArray();
        }

        public void Dispose()
        {
        }
    }
}
