using System;
using System.Security.Cryptography;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Crypto of the licence exchange: random challenges and AES-CCM decryption of the
    /// instrument's reply (laid out as 12-byte nonce, cipher text, 16-byte tag).
    /// </summary>
    internal static class Encryption
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        internal static byte[] GetSecureRandom(int length) => RandomNumberGenerator.GetBytes(length);

        /// <summary>Decrypts and authenticates a reply; throws CryptographicException when it does not verify.</summary>
        internal static byte[] CCMDecrypt(byte[] data, byte[] key)
        {
            if (data == null || data.Length < NonceSize + TagSize)
                throw new CryptographicException("Encrypted reply is too short.");
            var nonce = new ArraySegment<byte>(data, 0, NonceSize).ToArray();
            var cipher = new ArraySegment<byte>(data, NonceSize, data.Length - NonceSize - TagSize).ToArray();
            var tag = new ArraySegment<byte>(data, data.Length - TagSize, TagSize).ToArray();
            var plain = new byte[cipher.Length];
            using (var ccm = new AesCcm(key))
                ccm.Decrypt(nonce, cipher, tag, plain);
            return plain;
        }
    }
}
