/*
 * Start window that makes sure the app-data folder exists on load. On Continue it routes to Login
 * when a master-password file exists, or to MasterPassword setup otherwise.
 */
using System;
using System.Windows;

namespace Passcrate
{
	public partial class LoadScreen
	{
		public LoadScreen()
		{
			this.InitializeComponent();
		}
		private void btnContinue_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Hide();

				if (FileHandler.Exist(EncryptDecrypt.MPFilePath)) // Master password exists, load login window
				{
					Login login = new Login();
					login.Show();
				}
				else
				{
					// An accounts file without a master-password file is deleted, so setup begins
					// with an empty store.
					if (EncryptDecrypt.DBFileExist())
						FileHandler.Delete(EncryptDecrypt.DBFilePath);

					MasterPassword masterPassword = new MasterPassword();
					masterPassword.Show();
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Critical error. Application will be terminated", "PassCrate", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(1);
			}
		}
		private void btnExit_Click(object sender, RoutedEventArgs e)
		{
			Environment.Exit(0);
		}
		private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (!FileHandler.AppDataFolderExists())
				FileHandler.CreateAppDataFolder();
		}
	}
}
