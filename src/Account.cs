/*
 * Converts between tab-separated name/password lines and Account objects: CreateAccounts parses a
 * batch of lines, and ToString produces the line form again.
 */
using System;
using System.Collections.Generic;

namespace Passcrate
{
	public class Account
	{
		private string _accountName;
		private string _password;

		public string AccountName
		{
			get { return _accountName; }
			set { _accountName = value; }
		}
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}


		public Account(string accountName, string password)
		{
			_accountName = accountName;
			_password = password;
		}

		/// <summary>
		/// All-or-nothing: one line that does not split into exactly two parts empties the whole
		/// result, e.g. "a\tb\tc" gives an empty list.
		/// </summary>
		public static List<Account> CreateAccounts(List<string> lines)
		{
			List<Account> result = new List<Account>();

			foreach(String s in lines)
			{
				Account a = CreateAccount(s);
				if(a == null)
				{
					result.Clear();
					break;
				}
				result.Add(a);
			}

			return result;
		}
		private static Account CreateAccount(String line)
		{
			Account result = null;

			String[] split = line.Split('\t');
			if(split.Length == 2)
			{
				result = new Account(split[0], split[1]);
			}

			return result;
		}
		public override string ToString()
		{
			// This round-trips with CreateAccount only while neither field contains a tab.
			return AccountName + '\t' + Password;
		}
	}
}
