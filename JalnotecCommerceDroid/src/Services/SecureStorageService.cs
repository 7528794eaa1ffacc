/*
 * Stores string values encrypted on top of a local storage service. Save encrypts with Rijndael in
 * CBC mode and Base64-encodes the result; Load decodes and decrypts. The key is derived from a
 * constant passphrase with PasswordDeriveBytes, and a constant init vector is used. Null values
 * are saved as they are, and Remove and ClearAll pass straight through to the underlying store.
 */
namespace Jalnotec.Commerce.Droid.Services
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using Jalnotec.Commerce.API.Services.Interfaces;

    public class SecureStorageService : ISecureStorageService
    {
        private readonly ILocalStorageService localStorageService;

        private const string InitVector = "f5132b7e76484ab6";
        private const string PassPhrase = "PASSPHRASE_PLACEHOLDER";

        // This constant is used to determine the keysize of the encryption algorithm in bits.
        // We divide this by 8 within the code below to get the equivalent number of bytes.
        private const int Keysize = 256;

        public SecureStorageService(ILocalStorageService localStorageService)
        {
            this.localStorageService = localStorageService;
        }

        /// <summary>
        /// A missing or empty stored value loads as an empty string rather than null.
        /// </summary>
        public string Load(string key)
        {
            var encrypted = this.localStorageService.Load(key);
            return this.DecryptString(encrypted);
        }

        /// <summary>
        /// Always reports true. Null is stored unencrypted, and an empty string is stored as an
        /// empty string because EncryptString returns one for it.
        /// </summary>
        public bool Save(string key, string value)
        {
            if (value == null)
                this.localStorageService.Save(key, value);
            else
            {
                var encryptedValue = this.EncryptString(value.ToString());
                this.localStorageService.Save(key, encryptedValue);
            }

            return true;
        }

        private string EncryptString(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            var initVectorBytes = Encoding.UTF8.GetBytes(InitVector);
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            var password = new PasswordDeriveBytes(PassPhrase, null);
            // Takes 256 / 8 = 32 bytes of derived key material.
            var keyBytes = password.GetBytes(Keysize / 8);
            var symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
            var memoryStream = new MemoryStream();
            var encrypt = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            encrypt.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock writes the padded last block. With the default PKCS7 padding, a
            // 5-byte plaintext becomes 16 cipher bytes and 24 Base64 characters.
            encrypt.FlushFinalBlock();

            var cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            encrypt.Close();

            return Convert.ToBase64String(cipherTextBytes);
        }

        private string DecryptString(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            var initVectorBytes = Encoding.ASCII.GetBytes(InitVector);
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            // A fresh PasswordDeriveBytes is made for each call so GetBytes yields the same first
            // 32 bytes as during encryption; reusing one instance would continue its byte stream.
            var password = new PasswordDeriveBytes(PassPhrase, null);
            var keyBytes = password.GetBytes(Keysize / 8);
            var symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
            var memoryStream = new MemoryStream(cipherTextBytes);
            var decrypt = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // Plaintext is never longer than its ciphertext, so a buffer of the cipher length is
            // enough. ReadAtLeast with throwOnEndOfStream false returns how many bytes were really
            // decrypted, for example 5 from a 16-byte block, and only those are decoded.
            var plainTextBytes = new byte[cipherTextBytes.Length];
            var decryptedByteCount = decrypt.ReadAtLeast(plainTextBytes, plainTextBytes.Length, throwOnEndOfStream: false);
            memoryStream.Close();
            decrypt.Close();

            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }

        public bool ClearAll()
        {
            return this.localStorageService.ClearAll();
        }

        public bool Remove(string key)
        {
            return this.localStorageService.Remove(key);
        }
    }
}
