/*
 * Helpers for AesCounterMode and RSACryptoServiceProvider. The array and stream Encrypt overloads
 * all go through a CryptoStream, and the Hex RSA variants carry bytes as uppercase ASCII hex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.Text;

namespace VelreLia.Crypto {

  public static class CryptoUtil {

    /// <summary>
    /// The result is the starting counter followed by the ciphertext. The counter is copied after
    /// encrypting, which still gives the starting value because the transform advanced only its own
    /// copy. Example: 5 plain bytes give 21 bytes.
    /// </summary>
    public static byte[] EncryptAndAddCounter(AesCounterMode ctr, byte[] plain) {
      byte[] cipherAndCounter = new byte[plain.Length + ctr.Counter.Length];
      Encrypt(ctr, plain, 0, plain.Length, cipherAndCounter, ctr.Counter.Length);
      Array.Copy(ctr.Counter, cipherAndCounter, ctr.Counter.Length);
      return cipherAndCounter;
    }

    public static void Encrypt(AesCounterMode ctr, byte[] plain, int inputOffset, int inputLength, byte[] cipher, int outputOffset) {
      using (Stream plaintext = new MemoryStream(plain, inputOffset, inputLength)) {
        // This stream is fixed over inputLength bytes of cipher, which is enough because counter
        // mode keeps the length unchanged.
        using (Stream ciphertext = new MemoryStream(cipher, outputOffset, inputLength)) {
          Encrypt(ctr, plaintext, ciphertext);
          return;
        }
      }
    }

    public static void Encrypt(AesCounterMode ctr, Stream input, Stream output) {
      // Disposing the CryptoStream runs the final-block transform, which writes any trailing
      // partial block.
      using (Stream cryptoOutputStream = new CryptoStream(output, ctr.CreateEncryptor(), CryptoStreamMode.Write)) {
        input.CopyTo(cryptoOutputStream);
      }
    }

    public static void Encrypt(AesCounterMode ctr, byte[] plain, byte[] cipher) {
      Encrypt(ctr, plain, 0, plain.Length, cipher, 0);
    }

    public static byte[] RSAEncrypt(byte[] n, byte[] e, byte[] plain) {
      RSAParameters par = new RSAParameters() {
        Modulus = n,
        Exponent = e
      };
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
      rsa.ImportParameters(par);
      // false selects PKCS#1 v1.5 padding.
      return rsa.Encrypt(plain, false);
    }

    public static byte[] RSADecrypt(RSAParameters par, byte[] cipher) {
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
      rsa.ImportParameters(par);
      return rsa.Decrypt(cipher, false);
    }

    public static string ByteArrayToHexString(byte[] ba) {
      return BitConverter.ToString(ba).Replace("-", "");
    }

    public static byte[] HexStringToByteArray(string hex) {
      // Example: "0AFF" gives [0x0A, 0xFF]. With an odd length, the last character is ignored.
      return Enumerable.Range(0, hex.Length / 2)
          .Select(x => Convert.ToByte(hex.Substring(x * 2, 2), 16))
          .ToArray();
    }

    public static byte[] RSAEncryptHex(byte[] n, byte[] e, byte[] bytes) {
      // Hex doubles the length, so a 2048-bit key (245-byte v1.5 limit) takes at most 122 raw
      // bytes.
      byte[] hexbytes = Encoding.ASCII.GetBytes(ByteArrayToHexString(bytes));
      return RSAEncrypt(n, e, hexbytes);
    }

    public static byte[] RSADecryptHex(RSAParameters par, byte[] bytes) {
      byte[] hexbytes = RSADecrypt(par, bytes);
      return HexStringToByteArray(Encoding.ASCII.GetString(hexbytes));
    }

  }

}
