using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
namespace TELNETRA.ZENDELIA.Security
{
    public static class Cryptography
    {
        private static readonly int _saltSize = 32;
        

        /// <summary>
        /// Returns an encrypted string
        /// </summary>
        /// <param name="plainText">
        /// plainText is the string to be encrypted. 
        /// </param>
        /// <param name="key">
        /// key is the key used to encrypt
        /// </param>
        public static string Encrypt(string plainText, string key)
        {
            if (String.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (String.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            // generate salt
            using (var keyGenerator = new Rfc2898DeriveBytes(key, _saltSize))
            {
                var salt = keyGenerator.Salt;
                var IV = keyGenerator.GetBytes(16);

                var keyBytes = Encoding.Default.GetBytes(key);
                var md5 = MD5.Create();
                var hash = md5.ComputeHash(keyBytes);

                var hashValue = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                {
                    hashValue.Append(hash[i].ToString("X2"));
                }
                var keyStr = hashValue.ToString();
                var hashKeyBytes = Encoding.UTF8.GetBytes(keyStr);

                // create an AES object
                using (var aesObject = new AesManaged())
                {
                    aesObject.Padding = PaddingMode.PKCS7;

                    // create an encryptor with the 
                    // specified key and IV
                    using (var ICTransform = aesObject.CreateEncryptor(hashKeyBytes, IV))

                    // create a memory stream and a 
                    // crypto stream
                    using (var memStream = new MemoryStream())
                    using (var cryptoStream = new CryptoStream(memStream, ICTransform, CryptoStreamMode.Write))
                    {
                        // wrap the crypto stream with a stream 
                        // writer and write the plain text block
                        using (var sWriter = new StreamWriter(cryptoStream))
                            sWriter.Write(plainText);

                        // convert the memory stream into a byte array
                        var cipherBytes = memStream.ToArray();

                        // prepend the IV to the byte stream
                        Array.Resize(ref salt, IV.Length + cipherBytes.Length);
                        Array.Copy(IV, 0, salt, 0, IV.Length);
                        Array.Copy(cipherBytes, 0, salt, IV.Length, cipherBytes.Length);
                    }
                }

                // return as base64 string
                return Convert.ToBase64String(salt);
            }
        }


        public static string WebEncrypt(String plainText, String key)
        {
            if (String.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (String.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            // generate salt
            using (var keyGenerator = new Rfc2898DeriveBytes(key, _saltSize))
            {
                var salt = keyGenerator.Salt;

                // derive a 256-bit key by generating a 32 bytes password and salt hash
                var bytes = keyGenerator.GetBytes(32);

                // derive the first 128 bits for the encryption vector
                var IV = keyGenerator.GetBytes(16);


                using (var aesObject = new AesManaged())
                {
                    aesObject.Padding = PaddingMode.PKCS7;

                    // create an encryptor with the 
                    // specified key and IV
                    using (var ICTransform = aesObject.CreateEncryptor(bytes, IV))

                    // create a memory stream and a 
                    // crypto stream
                    using (var MemStream = new MemoryStream())
                    using (var cryptoStream = 
                        new CryptoStream(MemStream, ICTransform, CryptoStreamMode.Write))
                    {
                        // wrap the crypto stream with a stream 
                        // writer and write the plain text block
                        using (var SWriter = new StreamWriter(cryptoStream))
                            SWriter.Write(plainText);

                        // convert the memory stream into a byte array
                        byte[] cipherBytes = MemStream.ToArray();

                        // prepend the salt to the byte stream
                        Array.Resize(ref salt, _saltSize + cipherBytes.Length);
                        Array.Copy(cipherBytes, 0, salt, _saltSize, cipherBytes.Length);
                    }
                }

                // return as base64 string
                return Convert.ToBase64String(salt);
            }
        }

        public static string WebDecrypt(String ciphertext, String key)
        {
            if (String.IsNullOrEmpty(ciphertext))
                throw new ArgumentNullException("cipherText");
            if (String.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            // retrieve the entire data block
            var entire = Convert.FromBase64String(ciphertext);

            // extract the salt
            var salt = entire.Take(_saltSize).ToArray();

            // extract the bare cipher
            var cipher = entire.Skip(_saltSize).ToArray();

            // create a crypto key generator
            using (var keyGenerator = new Rfc2898DeriveBytes(key, salt))
            {
                // derive the 256-bit key, then the Initialization Vector, as WebEncrypt does
                var keyBytes = keyGenerator.GetBytes(32);
                var IV = keyGenerator.GetBytes(16);

                // create an AES object
                using (var aesObject = new AesManaged())
                {
                    aesObject.Padding = PaddingMode.PKCS7;

                    // create an decryptor with the 
                    // specified key and IV
                    using (var ICTransform = aesObject.CreateDecryptor(keyBytes, IV))

                    // create a memory stream and a 
                    // crypto stream
                    using (var memStream = new MemoryStream(cipher))
                    using (var cryptoStream = new CryptoStream(memStream, ICTransform, CryptoStreamMode.Read))
                    {
                        // wrap the crypto stream with a stream 
                        // reader and read the plain text block
                        using (var sReader = new StreamReader(cryptoStream))
                            return sReader.ReadToEnd();
                    }
                }
            }
        }

        public static string Decrypt(String ciphertext, String key)
        {
            if (String.IsNullOrEmpty(ciphertext))
                throw new ArgumentNullException("cipherText");
            if (String.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            // retrieve the entire data block
            var entire = Convert.FromBase64String(ciphertext);

            // extract the IV
            var salt = entire.Take(16).ToArray();

            // extract the bare cipher
            var cipher = entire.Skip(16).Take(entire.Length - 16).ToArray();

            // create a crypto key generator
            using (var keyGenerator = new Rfc2898DeriveBytes(key, salt))
            {
                // extract the Initialization Vector
                var IV = salt.Take(16).ToArray();

                var keyBytes = Encoding.Default.GetBytes(key);
                var md5 = MD5.Create();
                var hash = md5.ComputeHash(keyBytes);

                var hashValue = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                {
                    hashValue.Append(hash[i].ToString("X2"));
                }
                var keyStr = hashValue.ToString();
                var hashKeyBytes = Encoding.UTF8.GetBytes(keyStr);

                // create an AES object
                using (var aesObject = new AesManaged())
                {
                    aesObject.Padding = PaddingMode.PKCS7;

                    // create an decryptor with the 
                    // specified key and IV
                    using (var ICTransform = aesObject.CreateDecryptor(hashKeyBytes, IV))

                    // create a memory stream and a 
                    // crypto stream
                    using (var memStream = new MemoryStream(cipher))
                    using (var cryptoStream = new CryptoStream(memStream, ICTransform, CryptoStreamMode.Read))
                    {
                        // wrap the crypto stream with a stream 
                        // reader and read the plain text block
                        using (var sReader = new StreamReader(cryptoStream))
                            return sReader.ReadToEnd();
                    }
                }
            }
        }

    }

}
