/*
 * Builds passwords by choosing, for each position, one of four character sets at random and then a
 * character from that set, using a cryptographic generator.
 */
using System;
using System.Security.Cryptography;

namespace Passcrate
{
	static class RandomPassword
	{
        private const String _lowCharacters		= "abcdefghijklmnopqrstuvwzyx";				        // 26 charactesrs
        private const String _upCharacters      = "ABCDEFGHIJKLMNOPQRSTUVWZYX";				        // 26 charactesrs
        private const String _numbers			= "0123456789";								        // 10 charactesrs
        private const String _specialChars	    = "!?@*=&%";									    // 7 charactesrs
		
        public static String GeneratePassword(int length)
		{
			String password = "";
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				for(int i = 0; i < length; i++)
				{
					// Each set has equal chance, so a single special character (1/4 × 1/7) is
					// likelier than a single letter (1/4 × 1/26).
					int nr = Next(rng, 4);
					if(nr == 0)
					{
						int index = Next(rng, _lowCharacters.Length);
						password += _lowCharacters[index];
					}
					else if(nr == 1)
					{
						int index = Next(rng, _upCharacters.Length);
						password += _upCharacters[index];
					}
					else if(nr == 2)
					{
						int index = Next(rng, _numbers.Length);
						password += _numbers[index];
					}
					else
					{
						int index = Next(rng, _specialChars.Length);
						password += _specialChars[index];
					}
				}
			}
			return password;
		}
		private static int Next(RandomNumberGenerator rng, int maxValue)
		{
			byte[] buffer = new byte[4];
			// Rejection sampling keeps the results uniform. For maxValue 7, uint.MaxValue % 7 = 3,
			// so limit = 4294967292, a multiple of 7, and any value at or above it is redrawn.
			uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
			uint value;
			do
			{
				rng.GetBytes(buffer);
				value = BitConverter.ToUInt32(buffer, 0);
			} while (value >= limit);
			return (int)(value % (uint)maxValue);
		}
	}
}
