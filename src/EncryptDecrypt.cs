/*
 * Encrypts and decrypts the master-password record and the account records with Rijndael in CBC
 * mode and a 256-bit key, storing each through FileHandler as salt, ciphertext and IV. Each record
 * gets a fresh 8-byte salt and 16-byte IV, and its key is derived with PBKDF2 from either the
 * hashed master password or the static Key. Login stores the verified hash in Key, which the
 * account methods then use. Errors go through the static Delegate, whose flag tells the caller
 * whether to stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Passcrate
{
	public static class EncryptDecrypt
	{
		// Constants
		const int _iterations = 1000;	// Number of iterations for Key derivation
		/// <summary>
		/// GetBytes(_keySize / 8) therefore asks for 32 key bytes.
		/// </summary>
		const int _keySize = 256;   	// Key size in bits

		// File name member variables
		static string _mpFileName = "mp.pcdb";
		static string _dbFileName = "db.pcdb";

		/// <summary>
		/// This is empty until Login assigns the verified password hash.
		/// </summary>
		static string _key = "";
		/// <summary>
		/// It is invoked without a null check, so it must be assigned before any method here
		/// reports an error.
		/// </summary>
		static SetMessageDelegate _delegate = null;

		// Properties
		public static string MPFilePath     { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PassCrate", _mpFileName); } }
		/// <summary>
		/// Both paths sit in a PassCrate folder under roaming AppData and are rebuilt on every
		/// read, so that folder must exist before a file can be created.
		/// </summary>
		public static string DBFilePath     { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PassCrate", _dbFileName); } }
		public static string Key            { get { return _key; } set { _key = value; } }
		public static SetMessageDelegate Delegate { get { return _delegate; } set { _delegate = value; } }


		public static bool DBFileExist()
		{
			return FileHandler.Exist(DBFilePath);
		}
        /// <summary>
        /// Returns the SHA-256 of the UTF-8 input as 64 lowercase hex characters (32 bytes × 2). On
        /// failure it reports a stopping error and returns an empty string.
        /// </summary>
        public static string ComputeHash(string input)
        {
            string output = "";
            try
            {
                using (SHA256Managed hasher = new SHA256Managed())
                {
                    byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                    output = ByteArrayToString(hasher.ComputeHash(inputBytes));
                }
            }
            catch (Exception)
            {
                Delegate(true, "Failed to compute hash");
            }
            return output;
        }

        #region Master password
        /// <summary>
        /// Encrypts the hash under a key derived from that same hash, so only an equal hash
        /// decrypts it back to an equal string, which Login compares. The 64-byte UTF-8 hash gains
        /// a full padding block and becomes 80 cipher bytes. The record is appended, and
        /// DecryptMasterPassword accepts a file holding exactly one record.
        /// </summary>
        public static void EncryptMasterPassword(string hashedMasterPassword)      // Encrypts the master password
        {
            bool breakExecution = false;
            try
            {
                using (RijndaelManaged cipher = new RijndaelManaged())
                {
                    // The Cipher slot temporarily carries the plaintext here.
                    FileData data = new FileData(GenerateRandomBytes(sizeof(ulong)), Encoding.UTF8.GetBytes(hashedMasterPassword), GenerateRandomBytes(16));

                    // Key derivation
                    byte[] key = new Rfc2898DeriveBytes(hashedMasterPassword, data.Salt, _iterations).GetBytes(_keySize / 8);
                    cipher.Mode = CipherMode.CBC;
                    using (ICryptoTransform enc = cipher.CreateEncryptor(key, data.IV))
                    {
                        using (MemoryStream encStream = new MemoryStream())
                        {
                            using (CryptoStream crypto = new CryptoStream(encStream, enc, CryptoStreamMode.Write))
                            {
                                crypto.Write(data.Cipher, 0, data.Cipher.Length);
                                // FlushFinalBlock writes the padded last block, so encStream must
                                // be read after it.
                                crypto.FlushFinalBlock();
                                byte[] cipherBytes = encStream.ToArray();
                                encStream.Close();
                                crypto.Close();

                                FileData fData = new FileData(data.Salt, cipherBytes, data.IV);
                                if (!FileHandler.Append(MPFilePath, fData))
                                {
                                    breakExecution = true;
                                    throw new Exception("Failed to update master password file");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the append failure sets breakExecution and keeps its own message; any other
                // exception is reported as retryable.
                string message = breakExecution ? e.Message : "Please try again..";
                Delegate(breakExecution, message);
            }
        }
        /// <summary>
        /// Returns the decrypted hash, or an empty string on failure. A wrong input usually makes
        /// the padding check throw, which is reported as a non-stopping login failure; otherwise
        /// the resulting text does not equal the hash in Login.
        /// </summary>
        public static string DecryptMasterPassword(string input)                // Decrypts the master password
        {
            string masterPassword = "";
            bool breakExecution = false;
            try
            {
                List<FileData> data = FileHandler.Read(MPFilePath);
                if (data == null || data.Count != 1)                            // If unreadable or not exactly one entry
                {
                    breakExecution = true;
                    throw new Exception("Corrupt master password file");
                }

                // Key derivation
                byte[] key = new Rfc2898DeriveBytes(input, data[0].Salt, _iterations).GetBytes(_keySize / 8);

                using (RijndaelManaged cipher = new RijndaelManaged()) 
                {
                    cipher.Mode = CipherMode.CBC;
                    using (ICryptoTransform dec = cipher.CreateDecryptor(key, data[0].IV))
                    {
                        using (MemoryStream decStream = new MemoryStream(data[0].Cipher))
                        {
                            using (CryptoStream crypto = new CryptoStream(decStream, dec, CryptoStreamMode.Read))
                            {
                                // Padding only adds bytes, so the cipher length bounds the
                                // plaintext; numChars trims the buffer to what Read returned.
                                byte[] mpText = new byte[data[0].Cipher.Length];
                                int numChars = crypto.Read(mpText, 0, mpText.Length);
                                decStream.Close();
                                crypto.Close();
                                masterPassword = Encoding.UTF8.GetString(mpText, 0, numChars);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string message = breakExecution ? e.Message : "Login failed. Invalid password";
                Delegate(breakExecution, message);
            }
            return masterPassword;
        }
        #endregion

        #region Account
        /// <summary>
        /// Appends one account line as a new record, keyed from Key, and returns false when the
        /// append fails.
        /// </summary>
        public static bool EncryptAccount(String plainText)
		{
			bool result = true;

			try
            {
                using (RijndaelManaged cipher = new RijndaelManaged())
                {
                    FileData data = new FileData(GenerateRandomBytes(sizeof(ulong)), Encoding.UTF8.GetBytes(plainText), GenerateRandomBytes(16));

                    // Key derivation
                    byte[] key = new Rfc2898DeriveBytes(Key, data.Salt, _iterations).GetBytes(_keySize / 8);
                    cipher.Mode = CipherMode.CBC;
                    using (ICryptoTransform enc = cipher.CreateEncryptor(key, data.IV))
                    {
                        using (MemoryStream encStream = new MemoryStream())
                        {
                            using (CryptoStream crypto = new CryptoStream(encStream, enc, CryptoStreamMode.Write))
                            {
                                crypto.Write(data.Cipher, 0, data.Cipher.Length);
                                crypto.FlushFinalBlock();
                                byte[] cipherBytes = encStream.ToArray();
                                encStream.Close();
                                crypto.Close();

                                FileData outputData = new FileData(data.Salt, cipherBytes, data.IV);
                                result = FileHandler.Append(DBFilePath, outputData);
                                if (!result)
                                    throw new Exception("Failed to update file");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
			{
                // result is false only after a failed append, which keeps its own message; both
                // cases are reported as stopping.
                string message = result ? "Encryption failed" : e.Message;
				Delegate(true, message);
			}
			return result;
		}
		/// <summary>
		/// Rewrites the whole store. The file is deleted and confirmed gone, then each line is
		/// appended in order, stopping at the first failure. An empty list leaves no accounts file.
		/// </summary>
		public static void EncryptAllAccounts(List<String> lines)
		{
			FileHandler.Delete(DBFilePath);
			if (DBFileExist())
			{
				Delegate(true, "Failed to update file");
				return;
			}
			foreach(String s in lines)
			{
				if(!EncryptAccount(s))
					break;
			}
		}
		/// <summary>
		/// Any exception, including a padding error from a wrong Key, yields an empty string, which
		/// DecryptAllAccounts treats as a failure.
		/// </summary>
		public static String DecryptAccount(FileData data)
		{
			try
            {
                // Key derivation
                byte[] key = new Rfc2898DeriveBytes(Key, data.Salt, _iterations).GetBytes(_keySize / 8);
                using (RijndaelManaged cipher = new RijndaelManaged())
                {
                    cipher.Mode = CipherMode.CBC;
                    using (ICryptoTransform dec = cipher.CreateDecryptor(key, data.IV))
                    {
                        using (MemoryStream decStream = new MemoryStream(data.Cipher))
                        {
                            using (CryptoStream crypto = new CryptoStream(decStream, dec, CryptoStreamMode.Read))
                            {
                                byte[] accText = new byte[data.Cipher.Length];
                                int numChars = crypto.Read(accText, 0, accText.Length);
                                decStream.Close();
                                crypto.Close();
                                return Encoding.UTF8.GetString(accText, 0, numChars);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
		}
		/// <summary>
		/// All-or-nothing: one record that fails to decrypt clears the list with a stopping error.
		/// A missing or unreadable file gives a non-stopping message and an empty list.
		/// </summary>
		public static List<String> DecryptAllAccounts()
		{
            List<FileData> fileData = FileHandler.Read(DBFilePath);
            List<string> result = new List<String>();

            if (fileData == null)
            {
                Delegate(false, "Failed to read accounts");
                return result;
            }

            foreach (FileData data in fileData)
            {
				String line = DecryptAccount(data);
				if(line.Length == 0)
				{
					Delegate(true, "Decryption failed");
					result.Clear();
					break;
				}
				result.Add(line);
			}
            return result;
		}
        #endregion

        #region Helper methods
        /// <summary>
        /// Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a".
        /// </summary>
        private static String ByteArrayToString(byte[] arr)
		{
			String result = "";
			foreach(byte b in arr)
			{
				result += String.Format("{0:x2}", b);
			}
			return result;
		}
		/// <summary>
		/// This is called for 8-byte salts (sizeof(ulong)) and for 16-byte IVs, which match the
		/// 128-bit block.
		/// </summary>
		private static byte[] GenerateRandomBytes(int nrOfBytes)
		{
			byte[] bytes = new byte[nrOfBytes];

			using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(bytes);
			}

			return bytes;
		}
        #endregion
    }
}
