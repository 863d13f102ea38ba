/*
 * Tests the password store end to end: master-password checks, account encryption and loading,
 * rewriting, line parsing, random passwords and reading files. xUnit builds a new instance for
 * each test, so the constructor gives each test an empty store folder, a fresh message list and a
 * known key. Each test checks both the returned values and the (breakExecution, message) pairs
 * that EncryptDecrypt reports through its delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Passcrate;
using Xunit;

namespace Security.Tests
{
	// One class, so that the tests, which share the store folder and EncryptDecrypt's statics, run one at a time.
	public class StoreTests
	{
		/// <summary>
		/// Collects every report from EncryptDecrypt.Delegate in order, so tests can assert on the
		/// single or last message.
		/// </summary>
		private readonly List<Tuple<bool, string>> _messages = new List<Tuple<bool, string>>();

		public StoreTests()
		{
			// Points the config folder at a new temp directory, so no files are shared with other
			// tests or with the real store.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
			FileHandler.CreateAppDataFolder();
			EncryptDecrypt.Delegate = (breakExecution, message) => _messages.Add(Tuple.Create(breakExecution, message));
			EncryptDecrypt.Key = EncryptDecrypt.ComputeHash("master password");
		}

		[Fact]
		public void SetMasterPasswordThenLogin()
		{
			string hash = EncryptDecrypt.ComputeHash("correct horse");
			EncryptDecrypt.EncryptMasterPassword(hash);

			Assert.Equal(hash, EncryptDecrypt.DecryptMasterPassword(EncryptDecrypt.ComputeHash("correct horse")));
			Assert.Empty(_messages);

			// A wrong password returns an empty string and a report whose breakExecution flag is
			// false.
			Assert.Equal("", EncryptDecrypt.DecryptMasterPassword(EncryptDecrypt.ComputeHash("wrong horse")));
			Assert.Equal(Tuple.Create(false, "Login failed. Invalid password"), _messages.Single());

			// After a second write of the same hash, the same call that succeeded before must
			// report a corrupt file, with breakExecution true.
			EncryptDecrypt.EncryptMasterPassword(hash);
			Assert.Equal("", EncryptDecrypt.DecryptMasterPassword(hash));
			Assert.Equal(Tuple.Create(true, "Corrupt master password file"), _messages.Last());

			Directory.Delete(Path.GetDirectoryName(EncryptDecrypt.MPFilePath), true);
			EncryptDecrypt.EncryptMasterPassword(hash);
			Assert.Equal(Tuple.Create(true, "Failed to update master password file"), _messages.Last());
		}

		[Fact]
		public void AddAccountsThenLoadThem()
		{
			Account mail = new Account("mail", "secret");
			// The longer name and password make the line span more than one block.
			Account bank = new Account("bank account with a long name", "a password longer than a block");
			Assert.True(EncryptDecrypt.EncryptAccount(mail.ToString()));
			Assert.True(EncryptDecrypt.EncryptAccount(bank.ToString()));

			List<Account> loaded = Account.CreateAccounts(EncryptDecrypt.DecryptAllAccounts());
			Assert.Equal(new[] { "mail\tsecret", bank.ToString() }, loaded.Select(a => a.ToString()));
			Assert.Empty(_messages);

			EncryptDecrypt.Key = EncryptDecrypt.ComputeHash("another master password");
			// Loading with a different key gives an empty list and exactly one breaking
			// "Decryption failed" report.
			Assert.Empty(EncryptDecrypt.DecryptAllAccounts());
			Assert.Equal(Tuple.Create(true, "Decryption failed"), _messages.Single());
		}

		[Fact]
		public void EditAndDeleteRewriteTheStore()
		{
			EncryptDecrypt.EncryptAccount("mail\tsecret");
			EncryptDecrypt.EncryptAccount("bank\tpin");
			EncryptDecrypt.EncryptAccount("shop\tcart");

			List<string> changed = new List<string> { "mail\tnew secret", "shop\tcart" };
			EncryptDecrypt.EncryptAllAccounts(changed);

			Assert.Equal(changed, EncryptDecrypt.DecryptAllAccounts());
			Assert.Empty(_messages);
		}

		[Fact]
		public void CorruptAccountLineEmptiesTheList()
		{
			// One bad line, with no tab or with two tabs, empties the whole list instead of
			// skipping that line.
			Assert.Empty(Account.CreateAccounts(new List<string> { "mail\tsecret", "no tab" }));
			Assert.Empty(Account.CreateAccounts(new List<string> { "mail\tsecret", "two\ttabs\there" }));
		}

		[Fact]
		public void RandomPasswordHasTheLengthAndCharacters()
		{
			string password = RandomPassword.GeneratePassword(40);
			Assert.Equal(40, password.Length);
			Assert.All(password, c => Assert.Contains(c, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!?@*=&%"));
		}

		[Fact]
		public void ReadOfMissingOrCutOffFileFails()
		{
			Assert.Null(FileHandler.Read(EncryptDecrypt.DBFilePath));

			EncryptDecrypt.EncryptAccount("mail\tsecret");
			byte[] bytes = File.ReadAllBytes(EncryptDecrypt.DBFilePath);
			// Keeps only the first half of the file's bytes, so the read fails and reports without
			// breaking.
			File.WriteAllBytes(EncryptDecrypt.DBFilePath, bytes.Take(bytes.Length / 2).ToArray());
			Assert.Empty(EncryptDecrypt.DecryptAllAccounts());
			Assert.Equal(Tuple.Create(false, "Failed to read accounts"), _messages.Single());
		}
	}
}
