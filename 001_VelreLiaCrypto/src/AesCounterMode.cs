/*
 * Implements AES in counter mode as an Aes subclass. An inner ECB cipher without padding encrypts
 * a counter block, and that output is XORed with the data, so encrypting and decrypting use the
 * same transform. Each transform copies the instance's counter and advances only its copy, so the
 * Counter property keeps its starting value. PredictCounterValAfterEnc computes where a
 * transform's copy ends up after a given number of bytes.
 */
using System;
using System.Security.Cryptography;

namespace VelreLia.Crypto {
  public class AesCounterMode : Aes {

    private byte[] _counter;

    private readonly AesManaged _aes = new AesManaged {
      Mode = CipherMode.ECB,
      Padding = PaddingMode.None
    };

    public AesCounterMode(byte[] key = null, byte[] counter = null) {
      if (key != null) {
        Key = key;
      }
      if (counter != null) {
        Counter = counter;
      }
      else {
        Counter = GenerateCounter();
      }
      _aes.IV = new byte[16];
    }

    public byte[] Counter {
      get { return _counter; }
      set {
        if (value == null) {
          throw new ArgumentNullException("counter");
        }
        // The length must be BlockSize / 8, which is 16 bytes for AES's 128-bit block.
        if (value != null && value.Length != (BlockSize / 8)) {
          throw new ArgumentException(string.Format("Counter size must be equal to block size (actual: {0}, expected: {1})", value.Length, (BlockSize / 8)));
        }
        _counter = value;
      }
    }

    public static byte[] GenerateCounter() {
      byte[] counter = new byte[16];
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider()) {
        rng.GetBytes(counter);
      }

      return counter;
    }

    /// <summary>
    /// Setters with empty bodies throw away what is assigned, so IV, Padding and KeySize always
    /// report the inner cipher's values.
    /// </summary>
    public override byte[] IV { get { return _aes.IV; } set { } }
    public override KeySizes[] LegalKeySizes { get { return _aes.LegalKeySizes; } }
    public override PaddingMode Padding { get { return _aes.Padding; } set { } }
    public override byte[] Key { get { return _aes.Key; } set { _aes.Key = value; } }
    public override int KeySize { get { return _aes.KeySize; } set { } }
    public override int BlockSize { get { return _aes.BlockSize; } set { _aes.BlockSize = value; } }
    public override KeySizes[] LegalBlockSizes { get { return _aes.LegalBlockSizes; } }

    /// <summary>
    /// Both arguments are ignored, so the current Key and Counter are used.
    /// </summary>
    public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] ignoredParameter) {
      return new CryptoTransform(this);
    }

    public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] ignoredParameter) {
      return new CryptoTransform(this);
    }
    public override void GenerateKey() {
      _aes.GenerateKey();
    }

    public override void GenerateIV() {
    }

    /// <summary>
    /// The key is taken when the inner encryptor is created in the constructor.
    /// </summary>
    private class CryptoTransform : ICryptoTransform {
      private readonly byte[] _counter;
      private readonly ICryptoTransform _counterEncryptor;
      private byte[] encryptedCounter;
      private readonly int blockSize;
      public CryptoTransform(AesCounterMode counterMode) {
        blockSize = counterMode.Counter.Length;
        _counter = new byte[blockSize];
        Array.Copy(counterMode.Counter, _counter, blockSize);
        encryptedCounter = new byte[blockSize];
        _counterEncryptor = counterMode._aes.CreateEncryptor();
      }

      public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
        var transformedBytes = new byte[inputCount];
        TransformBlock(inputBuffer, inputOffset, inputCount, transformedBytes, 0);
        return transformedBytes;
      }

      /// <summary>
      /// The position i starts at zero on each call, so each call begins a fresh keystream block.
      /// Every call except the last must therefore cover whole blocks. Example: 20 bytes use two
      /// counter blocks, and bytes 16–19 are XORed with the start of the second block.
      /// </summary>
      public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
        for (var i = 0; i < inputCount; ++i) {
          if (i % blockSize == 0) {
            EncryptCounterThenIncrement();
          }
          outputBuffer[outputOffset + i] = (byte)(inputBuffer[inputOffset + i] ^ encryptedCounter[i % blockSize]);
        }
        return inputCount;
      }

      /// <summary>
      /// The counter is encrypted before it is incremented, so the first block uses the starting
      /// counter unchanged.
      /// </summary>
      private void EncryptCounterThenIncrement() {
        _counterEncryptor.TransformBlock(_counter, 0, _counter.Length, encryptedCounter, 0);
        IncrementCounter();
      }

      private void IncrementCounter() {
        Increment(_counter, 1);
      }

      public int InputBlockSize { get { return blockSize; } }
      public int OutputBlockSize { get { return blockSize; } }
      public bool CanTransformMultipleBlocks { get { return true; } }
      public bool CanReuseTransform { get { return false; } }

      public void Dispose() {
      }
    }

    /// <summary>
    /// Adds n to the array as a big-endian unsigned number, carrying toward byte 0. A carry out of
    /// byte 0 is dropped, so the counter wraps. Example: [0x00,0xFF] + 1 stores 0 and carries 1,
    /// giving [0x01,0x00].
    /// </summary>
    public static void Increment(byte[] counter, long n) {
      for (int i = counter.Length - 1; i >= 0; i--) {
        long h = n / 256;
        long k = n - h * 256 + counter[i];
        if (k >= 256) {
          h += 1;
        }
        counter[i] = (byte)(k % 256);
        if (h == 0) {
          break;
        }
        n = h;
      }
    }

    /// <summary>
    /// Rounds up to whole 16-byte blocks because a partial block still uses a counter value.
    /// Example: 33 bytes gives 3 blocks. The caller's array is left unchanged.
    /// </summary>
    public static byte[] PredictCounterValAfterEnc(byte[] counter, long bytes) {
      long blocks = bytes / 16;
      if (bytes > blocks * 16) {
        blocks += 1;
      }

      var orig = new byte[counter.Length];
      Array.Copy(counter, orig, counter.Length);
      Increment(orig, blocks);
      return orig;
    }
  }

}
