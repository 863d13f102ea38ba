/*
 * Keeps records in a binary file that starts with an Int32 count of arrays (three per record),
 * followed by each record's salt, cipher and IV, each prefixed by its Int32 length. Create writes
 * a zero header and hides the file, Append bumps the header and then writes at the end, and Read
 * walks the count back into FileData objects. Errors are swallowed: Read returns null, while
 * Append and Create return false.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Passcrate
{
	public static class FileHandler
	{
		/// <summary>
		/// The header counts arrays, not records, so two records are stored as 6.
		/// </summary>
		private const int _nrOfArraysPerItem = 3;

		public static bool Exist(String path)
		{
			return File.Exists(path);
		}
		public static List<FileData> Read(String path)
		{
            List<FileData> result = new List<FileData>();

			try
            {
                using (BinaryReader br = new BinaryReader(File.Open(path, FileMode.Open)))
                {
                    // For example, a header of 6 gives 2 records.
                    int size = br.ReadInt32() / _nrOfArraysPerItem;

                    for (int i = 0; i < size; i++)
                    {
                        FileData data = new FileData();

                        int saltCount = br.ReadInt32();
                        data.Salt = br.ReadBytes(saltCount);

                        int cipherCount = br.ReadInt32();
                        data.Cipher = br.ReadBytes(cipherCount);

                        int IVCount = br.ReadInt32();
                        data.IV = br.ReadBytes(IVCount);

                        result.Add(data);
                    }
                }
			}
			catch (Exception)
			{
				// Callers get null both for a missing file and for truncated data.
				result = null;
			}
			return result;
		}
		public static bool Append(String path, FileData data)
		{
			bool result = true;

			try
			{
				if (!Exist(path))
				{
					result = Create(path);
					if (!result)
						return result;
				}
                int size = 0;
                using (BinaryReader br = new BinaryReader(File.Open(path, FileMode.Open)))
                {
                    size = br.ReadInt32();
                }
                // FileMode.Open starts the writer at offset 0, so this overwrites only the 4-byte
                // header in place, e.g. 3 becomes 6, before the record is appended.
                using (BinaryWriter bw = new BinaryWriter(File.Open(path, FileMode.Open)))
                {
                    bw.Write(size + _nrOfArraysPerItem);
                }
                using (BinaryWriter bw = new BinaryWriter(File.Open(path, FileMode.Append)))
                {
                    bw.Write(data.Salt.Length);
                    bw.Write(data.Salt); //salt
					
					bw.Write(data.Cipher.Length);
                    bw.Write(data.Cipher); //cipher

					bw.Write(data.IV.Length);
                    bw.Write(data.IV); //IV
                }
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Failures are ignored, so callers check Exist afterwards, as EncryptAllAccounts does.
		/// </summary>
		public static void Delete(String path)
		{
			try
			{
				if (Exist(path))
				{
					File.Delete(path);
				}
			}
			catch (Exception) { }
		}
		public static bool Create(String path)
		{
            bool result = true;

            try
            {
                if (!Exist(path))
                {
                    // FileMode.Append creates the file, and the zero header marks an empty store.
                    using (BinaryWriter bw = new BinaryWriter(File.Open(path, FileMode.Append)))
                    {
                        int itemCount = 0;
                        bw.Write(itemCount);
                    }

                    Hide(path);
                }
            }
            catch (Exception)
			{
				result = false;
			}
			return result;
		}
		public static bool AppDataFolderExists()
		{
			return Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PassCrate"));
		}
		public static void CreateAppDataFolder()
		{
			Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PassCrate"));
		}

        private static void Hide(String path)
		{
            try
            {
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
            }
            catch (Exception) { }
		}
	}
}
