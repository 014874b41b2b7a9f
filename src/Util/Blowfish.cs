using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace LyricSpeaker.Util
{
    /// <summary>
    /// Blowfish in ECB mode with PKCS7 padding; the key is the UTF-8 bytes of the key text.
    /// </summary>
    public class Blowfish
    {
        private readonly KeyParameter _key;

        public Blowfish(string key)
        {
            _key = new KeyParameter(Encoding.UTF8.GetBytes(key));
        }

        /// <summary>
        /// Throws InvalidCipherTextException when the data is not a whole number of blocks or its
        /// padding is wrong.
        /// </summary>
        public byte[] Decrypt(byte[] data)
        {
            var cipher = new PaddedBufferedBlockCipher(new EcbBlockCipher(new BlowfishEngine()), new Pkcs7Padding());
            cipher.Init(false, _key);
            return cipher.DoFinal(data);
        }
    }
}
