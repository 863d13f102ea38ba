/*
 * Dialog that collects a new password twice, either typed or generated at the length from its
 * embedded length control, and exposes it through NewPassword once Set succeeds.
 */
using System;
using System.Windows;

namespace Passcrate
{
	public partial class Edit
	{
		/// <summary>
		/// This stays empty unless Set succeeds, and Set rejects empty input, so an empty value
		/// means no new password was accepted.
		/// </summary>
		private String _newPassword = "";

		public String NewPassword
		{
			get { return _newPassword; }
		}

		public Edit(String selectedItem)
		{
            InitializeComponent();

			Title = "EDIT " + selectedItem;
			txtNewPass.Focus();
			lblMessage.Content = "";
		}

		private void btnSet_Click(object sender, RoutedEventArgs e)
		{
			if (txtNewPass.Password.Length == 0)
			{
				lblMessage.Content = "Input missing";
				txtNewPass.Focus();
				return;
			}
			if(txtNewPass.Password != txtConfirmPass.Password)
			{
				lblMessage.Content = "Passwords doesn't match";
				clearFields();
				txtNewPass.Focus();
				return;
			}
			_newPassword = txtNewPass.Password;
			Close();
		}
		private void btnRandomizeEdit_Click(object sender, RoutedEventArgs e)
		{
			int length = EditRandomPwControl.passwordLength;
			// A value of -1 means the length text did not parse, and then nothing is generated.
			if(length != -1)
			{
				clearFields();
				String newPw = RandomPassword.GeneratePassword(length);
				setRandomPw(newPw);
			}
		}
		private void clearFields()
		{
			txtNewPass.Clear();
			txtConfirmPass.Clear();
		}
		private void setRandomPw(String pw)
		{
			txtNewPass.Password = pw;
			txtConfirmPass.Password = pw;
		}
	}
}
