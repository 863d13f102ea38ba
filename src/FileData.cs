/*
 * Holds one stored record's salt, ciphertext and IV as array references, which FileHandler writes
 * in that order.
 */
namespace Passcrate
{
	public class FileData
	{
		private byte[] _salt;
		private byte[] _cipher;
		private byte[] _IV;

		public byte[] Salt
		{
			get { return _salt; }
			set { _salt = value; }
		}
		public byte[] Cipher
		{
			get { return _cipher; }
			set { _cipher = value; }
		}

		public byte[] IV
		{
			get { return _IV; }
			set { _IV = value; }
		}

		/// <summary>
		/// All three arrays stay null until FileHandler.Read fills them.
		/// </summary>
		public FileData()
		{
			_salt = null;
			_cipher = null;
			_IV = null;
		}
		public FileData(byte[] salt, byte[] cipher, byte[] IV)
		{
			_salt = salt;
			_cipher = cipher;
			_IV = IV;
		}
	}
}
