/*
 * Verifies the typed password by using its hash to decrypt the stored master-password record. On a
 * match, the hash becomes EncryptDecrypt.Key and the main window opens.
 */
using System;
using System.Windows;

namespace Passcrate
{
	public partial class Login
	{
		private bool _breakExecution;

		public Login()
		{
            InitializeComponent();

			txtPassword.Focus();
		}

		public void SetMessage(bool breakExecution, String message)
		{
			// EncryptDecrypt calls this to report errors, and a true flag makes btnLogin_Click
			// stop.
			_breakExecution = breakExecution;
			lblLoginMsg.Content = message;
			txtPassword.Clear();
		}
		private void MetroWindow_Closed(object sender, EventArgs e)
		{
			// Closing this window ends the process, which is why a successful login hides it
			// instead.
			Environment.Exit(0);
		}
		private void btnLogin_Click(object sender, RoutedEventArgs e)
		{
			EncryptDecrypt.Delegate = SetMessage;

            lblLoginMsg.Content = "";
            _breakExecution = false;
			String hashOfInput = EncryptDecrypt.ComputeHash(txtPassword.Password);

            if (_breakExecution) //failed to compute hash
                return;

            String decryptedMasterPassword = EncryptDecrypt.DecryptMasterPassword(hashOfInput);

            if (_breakExecution) //failed to decrypt mp
                return;

            txtPassword.Clear();

            if (hashOfInput == decryptedMasterPassword)
			{
				EncryptDecrypt.Key = hashOfInput;
				Hide();

				MainWindow main = new MainWindow();
				main.Show();
			}
		}
	}
}
