using System.Collections.Generic;
using System.Text;
using LyricSpeaker.Util;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

namespace LyricSpeaker.Tests.Util
{
	public class BlowfishTests
	{
		[Fact]
		public void DecryptsDataEncryptedWithTheSameKey()
		{
			const string key = "BLOWFISH_KEY_PLACEHOLDER";
			var plain = Lyrics.Pack(new Dictionary<string, object> { { "result", Lyrics.Text("hello") } });
			var cipher = new PaddedBufferedBlockCipher(new EcbBlockCipher(new BlowfishEngine()), new Pkcs7Padding());
			cipher.Init(true, new KeyParameter(Encoding.UTF8.GetBytes(key)));

			Assert.Equal(plain, new Blowfish(key).Decrypt(cipher.DoFinal(plain)));
		}
	}
}
