/*
 * Runs the main account screen: it keeps an in-memory account list in step with the combo box,
 * writes the list through EncryptDecrypt after each add, edit or delete, and offers clipboard,
 * reset and password-generation actions. EncryptDecrypt reports problems through a delegate
 * pointed at SetMessage, which sets _breakExecution. Each write resets that flag to false, calls
 * EncryptDecrypt, then checks the flag. If it is set, the handler deletes the database file and
 * returns before updating the UI. Index i in _accounts is expected to match index i in cbPw.Items,
 * because handlers use cbPw.SelectedIndex to index the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace Passcrate
{
    // Delegate used to report messages back to the active window.
    public delegate void SetMessageDelegate(bool breakExecution, string message);

    public partial class MainWindow : MetroWindow
    {
        #region Variables

        /// <summary>
        /// Set by SetMessage when an EncryptDecrypt call reports that execution must stop; handlers
        /// clear it before each operation and test it straight after.
        /// </summary>
        private bool _breakExecution;
        /// <summary>
        /// Kept in the same order as cbPw.Items, so both collections must always be changed
        /// together.
        /// </summary>
        List<Account> _accounts = new List<Account>();

        #endregion

        /// <summary>
        /// MainWindow Init.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Wired before UpdateFromFile so that messages raised while decrypting the stored
            // accounts land on this window's label and flag.
            EncryptDecrypt.Delegate = SetMessage;
            UpdateFromFile();
        }

        #region Methods

        /// <summary>
        /// Callback given to EncryptDecrypt; it records whether the current operation must stop and
        /// shows the message.
        /// </summary>
        public void SetMessage(bool breakExecution, string message)
        {
            _breakExecution = breakExecution;
            lblMessage.Content = message;
        }

        /// <summary>
        /// Update accounts from file after Init.
        /// </summary>        
        private void UpdateFromFile()
        {
            try
            {
                // With no database file, nothing is loaded and the combo stays empty.
                if (EncryptDecrypt.DBFileExist())
                {
                    List<string> tempList = EncryptDecrypt.DecryptAllAccounts();

                    // A stop reported during decryption discards the database file instead of
                    // loading a partial list.
                    if (_breakExecution)
                    {
                        FileHandler.Delete(EncryptDecrypt.DBFilePath);
                        return;
                    }
                    else
                    {
                        _accounts = Account.CreateAccounts(tempList);
                    }

                    // Decrypted lines that yield no accounts are treated as a corrupt file; for
                    // example, 3 lines producing 0 accounts deletes the file, and the loop below
                    // then adds nothing.
                    if (_accounts.Count == 0 && tempList.Count > 0)
                    {
                        FileHandler.Delete(EncryptDecrypt.DBFilePath);
                        lblMessage.Content = "Database file is corrupt";
                    }

                    foreach (Account account in _accounts)
                    {
                        cbPw.Items.Add(account.AccountName);
                    }
                }

                // Selects the last account so copy, edit and delete have a target right after
                // start-up.
                if (cbPw.Items.Count > 0)
                {
                    cbPw.SelectedIndex = cbPw.Items.Count - 1;
                }
            }
            catch (Exception)
            {
                lblMessage.Content = "Failed to read accounts";
            }
        }

        #endregion

        #region Events

        #region Window Event(s)
        private void MetroWindow_Closed(object sender, EventArgs e)
        { Environment.Exit(0); }

        #endregion

        #region Tile(s)
        private void tileWeb_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://author.example");
        }

        private void tileDoc_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://author.example/portfolio/passcrate/");
        }

        private void tileExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Button(s)
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When nothing is selected, SelectedItem is null and the ToString call throws,
                // which the catch below turns into "Nothing to delete..".
                lblMessage.Content = "";
                _breakExecution = false;
                String tempAccountName = cbPw.SelectedItem.ToString();  // Possible NullException.

                Account accountToDelete = _accounts[cbPw.SelectedIndex];
                List<string> tempList = new List<string>();
                // The account is removed first so that the rewritten file holds only the remaining
                // accounts.
                _accounts.Remove(accountToDelete);

                foreach (Account account in _accounts)
                {
                    tempList.Add(account.ToString());
                }

                // The whole database is rewritten from the remaining accounts rather than removing
                // a single entry.
                EncryptDecrypt.EncryptAllAccounts(tempList);

                if (_breakExecution)
                {
                    // Rolls the in-memory removal back at the same index, which is still selected
                    // because the combo box has not been touched yet.
                    _accounts.Insert(cbPw.SelectedIndex, accountToDelete);
                    FileHandler.Delete(EncryptDecrypt.DBFilePath);
                    return;
                }

                // The combo item is removed only after a successful write, which keeps it aligned
                // with _accounts.
                cbPw.Items.RemoveAt(cbPw.SelectedIndex);

                if (cbPw.Items.Count > 0)
                {
                    cbPw.SelectedIndex = cbPw.Items.Count - 1;
                }

                // Names up to 14 characters are echoed, so a 14-character name shows "name
                // deleted" and a 15-character one shows only "Deleted".
                if (!(tempAccountName.Length > 14))
                {
                    lblMessage.Content = tempAccountName + " deleted";
                }
                else
                {
                    lblMessage.Content = "Deleted";
                }
            }
            catch (NullReferenceException)
            {
                lblMessage.Content = "Nothing to delete..";
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lblMessage.Content = "";
                _breakExecution = false;

                // Both fields are required; when both are empty the name message wins because it
                // is checked first.
                if (txtName.Text.Length > 0 && txtPassword.Password.Length > 0)
                {
                    Account account = new Account(txtName.Text, txtPassword.Password);
                    // Only the new account is appended through EncryptAccount; the existing
                    // entries are not rewritten.
                    EncryptDecrypt.EncryptAccount(account.ToString());

                    if (_breakExecution)
                    {
                        FileHandler.Delete(EncryptDecrypt.DBFilePath);
                        return;
                    }

                    // The list and the combo are extended only after the write succeeded, so both
                    // stay in step.
                    _accounts.Add(account);

                    cbPw.Items.Add(account.AccountName);
                    cbPw.SelectedIndex = cbPw.Items.Count - 1;

                    txtName.Clear();
                    txtPassword.Clear();

                    // The cutoff here is 15 characters, one more than in the delete message.
                    if (!(account.AccountName.Length > 15))
                    {
                        lblMessage.Content = account.AccountName + " stored";
                    }
                    else
                    {
                        lblMessage.Content = "Account stored";
                    }

                    cbPw.SelectedIndex = cbPw.Items.Count - 1;
                }
                else if (txtName.Text.Length == 0)
                {
                    lblMessage.Content = "Account name is required";
                    txtName.Focus();
                }
                else
                {
                    lblMessage.Content = "Password is required";
                    txtPassword.Focus();
                }
            }
            catch (Exception)
            {
                lblMessage.Content = "Could not store password";
            }

        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lblMessage.Content = "";
                _breakExecution = false;
                // Edit is shown modally, so NewPassword is read only after the dialog closes; an
                // empty value means nothing changes.
                Edit frm = new Edit(cbPw.SelectedItem.ToString());  // Possible NullException.
                frm.ShowDialog();

                if (frm.NewPassword.Length > 0)
                {
                    Account account = _accounts[cbPw.SelectedIndex];
                    List<string> list = new List<string>();

                    // The password is changed on the shared Account object, so the serialized list
                    // below already carries it.
                    account.Password = frm.NewPassword;
                    foreach (var item in _accounts)
                    {
                        list.Add(item.ToString());
                    }

                    EncryptDecrypt.EncryptAllAccounts(list);

                    if (_breakExecution)
                    {
                        FileHandler.Delete(EncryptDecrypt.DBFilePath);
                        return;
                    }

                    lblMessage.Content = "Password Updated";
                }
            }
            catch (NullReferenceException)
            {
                lblMessage.Content = "Nothing to edit..";
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is selected.
                Clipboard.SetText(_accounts[cbPw.SelectedIndex].Password); // Possible ArgumentOutOfRangeException.
                lblMessage.Content = "Password is on clipboard";
            }
            catch (ArgumentOutOfRangeException)
            {
                lblMessage.Content = "Nothing to copy..";
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure that you want to delete all accounts and reset the master password?", "PassCrate", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Removes both the accounts file and the master password file, so the next start
                // asks for a new master password.
                FileHandler.Delete(EncryptDecrypt.DBFilePath);
                FileHandler.Delete(EncryptDecrypt.MPFilePath);

                _accounts.Clear();
                cbPw.Items.Clear();

                MasterPassword frm = new MasterPassword();
                frm.Show();

                // Hidden rather than closed, because the Closed handler would end the whole
                // process before the new master password window could be used.
                Hide();
            }
        }

        private void btnClearAcc_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure that you want to delete all accounts?", "PassCrate", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Only the accounts file is removed; the master password file stays.
                FileHandler.Delete(EncryptDecrypt.DBFilePath);
                _accounts.Clear();

                cbPw.Items.Clear();
                tabMain.Focus();
                lblMessage.Content = "All accounts cleared";
            }
        }

        private void btnAdd_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = "Add account " + txtName.Text;
        }

        private void btnEdit_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Button button = sender as Button;
            String accountName = "";

            // With an empty list the tooltip falls back to a blank account name.
            if (cbPw.Items.Count > 0)
            {
                accountName = cbPw.SelectedItem.ToString();
            }
           
            button.ToolTip = "Edit account " + accountName;
        }

        private void btnDelete_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Button button = sender as Button;
            String accountName = "";

            if (cbPw.Items.Count > 0)
            {
                accountName = cbPw.SelectedItem.ToString();
            }
            
            button.ToolTip = "Delete account " + accountName;
        }
        #endregion

        private void btnShowAll_Click(object sender, RoutedEventArgs e)
        {
            String text = "";
            Int32 size = 0;

            foreach( Account account in _accounts )
            {
                // Finds the longest name so every password starts in the same column.
                if ( account.AccountName.Length > size ) size = account.AccountName.Length;
            }   
            
            foreach( Account account in _accounts )
            {
                // For example, with names "ab" and "mail" size is 4, so "ab" is padded to 5
                // characters and the two passwords line up.
                text += account.AccountName.PadRight(size+1) + account.Password + Environment.NewLine; 
            }

            Clipboard.SetText(text);
            
            // With no accounts the text stays empty and no confirmation box is shown.
            if( text.Length > 0 )
            {
              MessageBox.Show("Name and passwords of all accounts are now available on the clipboard", "PassCrate", MessageBoxButton.OK , MessageBoxImage.Asterisk);
            }
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing runs before Closed, so the clipboard is emptied before Environment.Exit ends
            // the process, which removes copied passwords.
            Clipboard.Clear();
        }

        private void BtnRandomize_Click(object sender, RoutedEventArgs e)
        {
            var length = EditRandomPwControlMain.passwordLength;

            // A length of -1 leaves the password box unchanged.
            if (length != -1)
            {
                var password = RandomPassword.GeneratePassword(length);

                txtPassword.Password = password;
            }
        }
        #endregion
    }

}
