/*
 * Encrypts a byte buffer with AES-128 in CBC mode and zero padding, using the key and IV bytes
 * returned by GetKey and GetIv. Each call builds a fresh provider, so no cipher state is shared
 * between calls.
 */
using System;
using System.Security.Cryptography;

internal static class AesEncryptor
{
    private static byte[] GetKey()
    {
        // Placeholder key material.
        return new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };
    }

    private static byte[] GetIv()
    {
        // Placeholder initialization vector.
        return new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };
    }

    internal static byte[] Encrypt(byte[] data)
    {
        // Empty input is rejected with the same exception as null, so callers must pass at least
        // one byte.
        if (data == null || data.Length == 0)
            throw new ArgumentNullException(StringTable.Get(-932520096));

        using (var aes = new AesCryptoServiceProvider())
        {
            aes.KeySize = 128;
            // Key is assigned after KeySize, so the 16-byte array from GetKey is the key that gets
            // used.
            aes.Key = GetKey();
            aes.IV = GetIv();
            aes.Mode = CipherMode.CBC;
            // Zero padding rounds the output up to a multiple of 16 bytes: 20 input bytes give 32
            // output bytes, and 16 give 16.
            aes.Padding = PaddingMode.Zeros;
            ICryptoTransform encryptor = aes.CreateEncryptor();
            return encryptor.TransformFinalBlock(data, 0, data.Length);
        }
    }
}
