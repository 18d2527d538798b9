/*
 * Round-trips the VelreLia.Crypto helpers. AES in counter mode runs through CryptoUtil.Encrypt,
 * including restarting the keystream mid-stream from a predicted counter. RSA encryption uses a
 * bare modulus and exponent, and the result is decrypted with the full private key.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VelreLia.Crypto;
using Xunit;

namespace VelreLia.Shared.Tests
{
    public class CryptoTests
    {
        [Fact]
        public void AesCounterModeEncryptsAndDecryptsBackAndPredictsTheCounter()
        {
            // A random 32-byte key, which is the AES-256 key size.
            byte[] key = new byte[32];
            new RNGCryptoServiceProvider().GetBytes(key);
            byte[] plain = Encoding.UTF8.GetBytes(new string('x', 1000) + "end");
            byte[] counter = AesCounterMode.GenerateCounter();

            byte[] cipher = new byte[plain.Length];
            CryptoUtil.Encrypt(new AesCounterMode(key, counter), plain, cipher);
            Assert.NotEqual(plain, cipher);

            byte[] back = new byte[cipher.Length];
            // Counter mode XORs the data with a keystream derived from the key and counter.
            // Encrypting the ciphertext again with both unchanged therefore restores the
            // plaintext.
            CryptoUtil.Encrypt(new AesCounterMode(key, counter), cipher, back);
            Assert.Equal(plain, back);

            // Encrypting the second half alone from the predicted counter gives the same bytes as
            // the whole run (the offset is a block multiple, as the uploader's parts are).
            int offset = 512;
            // 512 bytes are 32 AES blocks of 16 bytes each, so the remaining 491 bytes of the
            // 1003-byte plaintext are encrypted on their own.
            byte[] half = new byte[plain.Length - offset];
            CryptoUtil.Encrypt(new AesCounterMode(key, AesCounterMode.PredictCounterValAfterEnc(counter, offset)),
                plain, offset, plain.Length - offset, half, 0);
            // The bytes match only if the predicted counter equals the one the full run had
            // reached at byte 512.
            Assert.Equal(cipher.Skip(offset).ToArray(), half);
        }

        [Fact]
        public void RsaEncryptionWithModulusAndExponentDecryptsWithThePrivateKey()
        {
            // A fresh 2048-bit key; exporting with true includes the private parameters that
            // decryption needs.
            var rsa = new RSACryptoServiceProvider(2048);
            RSAParameters privateKey = rsa.ExportParameters(true);
            byte[] secret = Encoding.ASCII.GetBytes("file key");

            // Only the public Modulus and Exponent are passed for encryption.
            byte[] encrypted = CryptoUtil.RSAEncrypt(privateKey.Modulus, privateKey.Exponent, secret);

            Assert.Equal(secret, CryptoUtil.RSADecrypt(privateKey, encrypted));
            // The hex form decrypts back to the same bytes.
            byte[] encryptedHex = CryptoUtil.RSAEncryptHex(privateKey.Modulus, privateKey.Exponent, secret);
            Assert.Equal(secret, CryptoUtil.RSADecryptHex(privateKey, encryptedHex));
        }
    }
}
