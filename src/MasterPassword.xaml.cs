/*
 * Asks for a new master password twice and enforces a minimum of 8 characters and a matching
 * confirmation. It then hashes the password with EncryptDecrypt.ComputeHash, stores the hash with
 * EncryptMasterPassword and installs it as EncryptDecrypt.Key. Only after that does it hide itself
 * and open MainWindow. Problems reported through the delegate set _breakExecution, which stops the
 * flow after either call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace Passcrate
{
    public partial class MasterPassword : MetroWindow
    {
        private bool _breakExecution;

        /// <summary>
        /// MasterPassword Init.
        /// </summary>
        public MasterPassword()
        {
            InitializeComponent();

            // Auto-focus control when form appear.
            txtSetMP.Focus();
        }

        /// <summary>
        /// Callback for EncryptDecrypt; every reported message also wipes both password boxes and
        /// returns focus for a new attempt.
        /// </summary>
        public void SetMessage(bool breakExecution, string message)
        {
            _breakExecution = breakExecution;
            lblMPMessage.Content = message;
            txtSetMP.Clear();
            txtConfirmMP.Clear();
            txtSetMP.Focus();
        }

        #region Events

        private void MetroWindow_Closed(object sender, EventArgs e)
        { Environment.Exit(0); }

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            lblMPMessage.Content = "";
            _breakExecution = false;

            String password = txtSetMP.Password;
            String passwordCompare = txtConfirmMP.Password;

            // Both boxes are cleared before validation, so every outcome leaves them empty.
            txtSetMP.Clear();
            txtConfirmMP.Clear();

            if (password.Length < 8)
            {
                txtSetMP.Focus();
                lblMPMessage.Content = "Your password must be at least 8 characters long";
            }
            else if (password != passwordCompare)
            {
                txtSetMP.Clear();
                txtConfirmMP.Clear();
                txtSetMP.Focus();
                lblMPMessage.Content = "Passwords do not match";
            }
            else
            {
                try
                {
                    // Taken back from MainWindow, which points the delegate at itself, so that
                    // hashing errors reach this window.
                    EncryptDecrypt.Delegate = SetMessage;
                    String hashMP = EncryptDecrypt.ComputeHash(password);

                    if (_breakExecution)
                    {
                        return;
                    }

                    EncryptDecrypt.EncryptMasterPassword(hashMP);

                    if (_breakExecution)
                    {
                        return;
                    }

                    // Set only after the hash was stored, and before MainWindow is created, since
                    // its constructor starts decrypting accounts.
                    EncryptDecrypt.Key = hashMP;

                    // Hidden rather than closed, because the Closed handler calls
                    // Environment.Exit.
                    Hide();
                    MainWindow frm = new MainWindow();
                    frm.Show();

                }
                catch (Exception)
                {
                    lblMPMessage.Content = "Please try again..";
                }
            }
        }
        #endregion
    }
}
