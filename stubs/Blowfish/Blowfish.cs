// Stand-in for the Blowfish class that Lyric speaker's lyric files are encrypted with: ECB over BouncyCastle's BlowfishEngine, key = the string's UTF-8 bytes.
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

public class Blowfish {
    private const int BlockSize = 8;

    private readonly byte[] _key;

    public Blowfish(string key) {
        _key = Encoding.UTF8.GetBytes(key);
    }

    // Zero-pads the data to whole 8-byte blocks.
    public byte[] Encrypt(byte[] data) {
        var padded = new byte[(data.Length + BlockSize - 1) / BlockSize * BlockSize];
        Array.Copy(data, padded, data.Length);
        return Process(true, padded);
    }

    // The padding added by Encrypt stays at the end of the result.
    public byte[] Decrypt(byte[] data) {
        if (data.Length % BlockSize != 0) {
            throw new ArgumentException("Blowfish data must be whole 8-byte blocks, got " + data.Length + " bytes");
        }
        return Process(false, data);
    }

    private byte[] Process(bool encrypt, byte[] data) {
        var engine = new BlowfishEngine();
        engine.Init(encrypt, new KeyParameter(_key));
        var result = new byte[data.Length];
        for (int offset = 0; offset < data.Length; offset += BlockSize) {
            engine.ProcessBlock(data, offset, result, offset);
        }
        return result;
    }
}
