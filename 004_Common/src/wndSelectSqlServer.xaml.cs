/*
 * Dialog that asks for a SQL Server instance and credentials, checks them and hands back the list
 * of databases. The constructor fills the authentication choice and proposes a named instance on
 * the local computer, and the search button replaces the server list with the instances found. OK
 * calls Sql.ServerExists with or without user name and password, depending on the authentication
 * choice. It sets DialogResult only on success, leaving the database names in Databases. While the
 * dialog is loaded, all splash windows are hidden, and they are shown again when it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common
{
    public partial class wndSelectSqlServer : WindowWk
    {
        /// <summary>
        /// Filled through the out parameter of Sql.ServerExists in btnOK_Click; stays null until OK
        /// has been pressed.
        /// </summary>
        private List<string> dataBases;

        public wndSelectSqlServer()
        {
            try
            {
                InitializeComponent();
                Title = Res.Verbindung_mit_SQL_Server_herstellen;
                // Index 0 must be Windows authentication and index 1 SQL Server authentication,
                // because WindowsAuthentication maps the selection to exactly these indices.
                cbbAuthentication.Items.Add(Res.Windows_Authentifizierung);
                cbbAuthentication.SelectedIndex = 0;
                cbbAuthentication.Items.Add(Res.SQL_Server_Authentifizierung);
                // Proposes the named instance SYMELIA on the local computer as the default server.
                cbbServerName.Text = UP.SystemInformationComputerName + @"\SYMELIA";
                cbbAuthentication.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Reports the error, closes the partly built window and rethrows, so construction
                // fails for the caller.
                UP.ExceptionHandler(ex);
                Close();
                throw ex;
            }
        }

        public String WindowTitle
        {
            get
            {
                return Title;
            }
            set
            {
                // Null falls back to the application product name.
                if (value == null)
                    Title = UP.ApplicationProductName;
                else
                    Title = value;
            }
        }

        public string ServerName
        {
            get
            {
                return cbbServerName.Text;
            }
            set
            {
                cbbServerName.Text = value;
            }
        }

        public bool WindowsAuthentication
        {
            get
            {
                // Any selection other than index 0, including none (-1), counts as SQL Server
                // authentication.
                return cbbAuthentication.SelectedIndex == 0;
            }
            set
            {
                if (value)
                {
                    cbbAuthentication.SelectedIndex = 0;
                }
                else
                {
                    cbbAuthentication.SelectedIndex = 1;
                }
            }
        }

        public string UserName
        {
            get
            {
                return tbxUserName.Text;
            }
            set
            {
                tbxUserName.Text = value;
            }
        }

        public string Password
        {
            get
            {
                return tbxPassword.Text;
            }
            set
            {
                tbxPassword.Text = value;
            }
        }

        public List<string> Databases
        {
            get
            {
                return dataBases;
            }
        }

        #region EventHander
        private void wndSelectSqlServer_Loaded(object sender, RoutedEventArgs e)
        {
            wndSplash.AllWndSplashVisible(false);
        }

        private void wndSelectSqlServer_Closed(object sender, EventArgs e)
        {
            // Re-shows splash windows only if the window was loaded and Loaded hid them, which
            // keeps the hide and show calls to AllWndSplashVisible paired.
            if (IsLoaded)
            {
                wndSplash.AllWndSplashVisible(true);
            }
        }

        private void btnSqlServerSearch_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            try
            {
                // Existing entries are cleared and replaced. The last instance found is selected,
                // and if none is found the server text is emptied.
                List<string> lSqlInstances = Sql.GetSqlServerInstances("SYMELIA");
                cbbServerName.Items.Clear();

                if (lSqlInstances.Count > 0)
                {
                    foreach (String lInstance in lSqlInstances)
                    {    
                        cbbServerName.Items.Add(lInstance);
                    }
                    cbbServerName.SelectedIndex = (cbbServerName.Items.Count - 1);
                }
                else
                {
                    cbbServerName.Text = string.Empty;
                }
            }
            finally
            {
                Cursor = null;
            }
        }

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			Cursor = Cursors.Wait;
			try
			{
                String lErrorMsg;
				// On success DialogResult becomes true, which closes the dialog. On failure the
				// error text from ServerExists is shown and the dialog stays open for another try.
				if (WindowsAuthentication)
				{
					
					if (Sql.ServerExists(ServerName, out dataBases, out lErrorMsg))
					{
						DialogResult = true;
					}
					else
					{
                        MsgBox(lErrorMsg, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
					}
				}
				else
				{
					if (Sql.ServerExists(ServerName, UserName, Password, out dataBases, out lErrorMsg))
					{
						DialogResult = true;
					}
					else
					{
						MsgBox(lErrorMsg, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
					}
				}
			}
			finally
			{
				Cursor = null;
			}
		}

        private void cbbAuthentication_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // User name and password are editable only for SQL Server authentication.
            tbxUserName.IsEnabled = !WindowsAuthentication;
            tbxPassword.IsEnabled = !WindowsAuthentication;
        }
        #endregion
    }
}
