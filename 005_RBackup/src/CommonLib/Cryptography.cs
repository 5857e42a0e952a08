using System;
using System.Security.Cryptography;
using System.Text;

namespace CommonLib
{
    /// <summary>
    /// Encryption of the files that RBNet uploads and restores.
    /// </summary>
    public class Cryptography
    {
        /// <summary>
        /// unsignedByte encrypts (uploads), signedByte decrypts (restores).
        /// </summary>
        public enum EncoderType
        {
            unsignedByte,
            signedByte
        }

        private static readonly byte[] SALT = Encoding.ASCII.GetBytes("RBackup.CommonLib");

        /// <summary>
        /// A Rijndael transform whose key and IV are derived from the password, so that what the
        /// unsignedByte transform encrypts, the signedByte transform of the same password
        /// decrypts.
        /// </summary>
        public static ICryptoTransform rijndaelCryptor(string password, EncoderType encoderType)
        {
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, SALT);
            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.Key = key.GetBytes(32);
            rijndael.IV = key.GetBytes(16);

            if (encoderType == EncoderType.unsignedByte)
                return rijndael.CreateEncryptor();
            return rijndael.CreateDecryptor();
        }

        /// <summary>
        /// Stand-in: the program's hidden strings stay hidden. Their decoder is not part of this
        /// code, so this decodes nothing and returns an empty string.
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            return String.Empty;
        }
    }
}
