using System;
using System.Windows;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Diagnostics;

namespace Common
{
	public partial class wndAbout : WindowWk
	{
		public delegate void SpecialDelegate();
		SpecialDelegate Special;
		
		string knulli = "";
		public string Knulli
		{ get { return knulli; } }

		public string UserName { get { return userName; } }
		string userName = "";

		Color userNameColor = Colors.Black;
		public Color UserNameColor { get { return userNameColor; } }

		/// <summary>
		/// Reads the combo box directly. When no culture is found for the selected English name, it
		/// compares the current UI culture with the installed one.
		/// </summary>
		public bool CultureChangedRestart
		{
			get
			{
				System.Globalization.CultureInfo selectedCulture = UP.GetCultureFromEnglishName(cbbCulture.SelectedItem.ToString());

				if (selectedCulture == null)
					return System.Globalization.CultureInfo.CurrentUICulture.Name != System.Globalization.CultureInfo.InstalledUICulture.Name;
				else
					return System.Globalization.CultureInfo.CurrentUICulture.Name != selectedCulture.Name;
			}
		}

		string updatePassword;
		public string UpdatePassword
		{
			get { return updatePassword; }
			set { updatePassword = value; }
		}

		public wndAbout(string aTitle,
			string aInfo,
			List<string> aOptionList,
			string aUserName,
			Color aUserNameColor,
			string aCopyRight,
			ImageSource aFirmImage,
			string aUriHomepage = null,
			string aUriUpdate = null,
			string aUpdatePassword = null)
		{
			try
			{
				knulli = "";
				userName = default(string);
				InitializeComponent();

				UpdatePassword = aUpdatePassword;

				Title = string.Format(Res.Info_über_x, aTitle ?? UP.ApplicationProductName);

				imgFirm.Source = aFirmImage == null ? UP.FirmIcon : aFirmImage;

				pbxKnulli.Visibility = Visibility.Hidden;

				tbkTitle.Text = aInfo == null ? UP.ApplicationProductName : aInfo;

				var assembly = Assembly.GetEntryAssembly(); // Ist weit, weit sicherer
				var version = assembly.GetName().Version;

				lblVersion.Content = version.ToString(2);

				lblRelease.Content = version.Build.ToString();

				if (version.Revision != 0)
					lblRelease.Content += "." + version.Revision;

				lblDate.Content = UP.RetrieveLinkerTimestamp(assembly.Location).Date.ToShortDateString();

				if (aOptionList != null && aOptionList.Count > 0)
				{
					cbbOptions.Items.Clear();

					for (int i = 0; i < aOptionList.Count; i++)
						cbbOptions.Items.Add(aOptionList[i]);

					cbbOptions.SelectedIndex = 0;
				}
				else
					gridOptions.Visibility = Visibility.Collapsed;

				// Tag always holds the chosen color, even when the name row is collapsed, because
				// the color dialog and the Closing handler cast it back to Color.
				tbxUserName.Tag = aUserNameColor;

				if (aUserName != null)
				{
					// White keeps the default foreground, just as the color dialog handler draws a
					// white choice in black.
					if (aUserNameColor != Colors.White)
						tbxUserName.Foreground = new SolidColorBrush(aUserNameColor);

					tbxUserName.Text = aUserName;
				}
				else
					gridUserName.Visibility = Visibility.Collapsed;

				int[] ids = USBManager.GetIDs();

				if (ids != null)
				{
					lblUSBManager_.Content = "Dongle";

					string str = string.Empty;

					// Joins the ids with ", ", e.g. {7, 42} gives "7, 42".
					for (int i = 0; i < ids.Length; i++)
					{
						if (i != 0)
							str += ", ";

						str += ids[i].ToString();
					}

					lblUSBManager.Content = str;
				}
				else
					gridUSBManager.Visibility = Visibility.Collapsed;

				// gridCulture
				var cultures = UP.GetResCultures();

				// The combo box is still filled when the row is hidden, so Closing and
				// CultureChangedRestart always find a selected item.
				if (cultures.Count == 0)
					gridCulture.Visibility = Visibility.Collapsed;

				// The standard entry sits at index 0 and is the fallback when the stored culture
				// matches no entry.
				cbbCulture.Items.Add(Res.Standard);

				// The stored value is a culture Name such as "de-DE", while the combo box shows
				// EnglishName, so each candidate is compared by Name.
				string culture = IniFile.GetSettingIniNoMsgBox<string>("Culture", UP.SystemInformationUserName, string.Empty);

				var enUSCulture = new System.Globalization.CultureInfo("en-US");
				cbbCulture.Items.Add(enUSCulture.EnglishName);
				if (culture == enUSCulture.Name)
					cbbCulture.SelectedItem = enUSCulture.EnglishName;

				foreach (var xxCulture in cultures)
				{
					cbbCulture.Items.Add(xxCulture.EnglishName);

					if (culture == xxCulture.Name)
						cbbCulture.SelectedItem = xxCulture.EnglishName;
				}

				if (cbbCulture.SelectedIndex == -1)
					cbbCulture.SelectedIndex = 0;

				// Special
				gridSpecial.Visibility = Visibility.Collapsed; // Ist voreinstellig unsichtbar

				if (string.IsNullOrWhiteSpace(aUriHomepage)
				    && string.IsNullOrWhiteSpace(aUriUpdate))
					gridHyperlink.Visibility = Visibility.Collapsed;
				else
				{
					if (string.IsNullOrWhiteSpace(aUriHomepage))
					{
						tbkHomepage.Visibility = Visibility.Collapsed;
					}
					else
					{
						hlkHomepage.NavigateUri = new Uri(aUriHomepage);
						hlkHomepage.Inlines.Clear();
						hlkHomepage.Inlines.Add(new Run(Res.Homepage));
					}

					if (string.IsNullOrWhiteSpace(aUriUpdate))
					{
						tbkUpdate.Visibility = Visibility.Collapsed;
					}
					else
					{
						hlkUpdate.NavigateUri = new Uri(aUriUpdate);

						hlkUpdate.Inlines.Clear();
						hlkUpdate.Inlines.Add(new Run(Res.Update));

						// When a password is given, the update link stays hidden until that
						// password is typed into pbxKnulli.
						if (!string.IsNullOrEmpty(aUpdatePassword))
							tbkUpdate.Visibility = Visibility.Collapsed;
					}
				}

				if (aCopyRight != null)
					lblCopyRight.Content = aCopyRight;

				lblCopyRight.Content = string.Format((string) lblCopyRight.Content, UP.RetrieveLinkerTimestamp(assembly.Location).Date.Year);
			}
			catch (Exception ex)
			{
				// The window is closed and the exception rethrown, so the caller gets no
				// half-built dialog. Closing then returns early when no culture was selected.
				UP.ExceptionHandler(ex);
				Close();
				throw;
			}
		}

		/// <summary>
		/// Shows the special row that the constructor collapses. The delegate runs when the special
		/// button is clicked.
		/// </summary>
		public void SetSpecial(string aLabel1String, string aLabel2String, string aBtnString,bool aBtnIsEnable, SpecialDelegate aSpecial)
		{
			lblSpecial1.Content = aLabel1String;
			lblSpecial2.Content = aLabel2String;
			btnSpecial.Content = aBtnString;
			Special = aSpecial;
			btnSpecial.IsEnabled = aBtnIsEnable;
			gridSpecial.Visibility = Visibility.Visible;
		}

		private void wndAbout_Loaded(object sender, RoutedEventArgs e)
		{
			wndSplash.AllWndSplashVisible(false);
		}

		private void wndAbout_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The properties are read after the dialog has closed, so the values are copied here
			// while the controls still exist. This runs on every close, including the title-bar
			// close, so the culture setting is saved even without OK.
			// After a constructor that failed before a culture was selected (Tag may be unset too)
			// nothing is copied or saved, so the constructor's own error is rethrown.
			if (cbbCulture == null || cbbCulture.SelectedItem == null)
				return;

			// Controls are read here because callers query the properties after the dialog has
			// closed.
			knulli = pbxKnulli.Password;

			if (tbxUserName.Visibility == Visibility.Visible)
				userName = tbxUserName.Text;

			userNameColor = (Color) tbxUserName.Tag;

			System.Globalization.CultureInfo selectedCulture = UP.GetCultureFromEnglishName(cbbCulture.SelectedItem.ToString());

			if (selectedCulture == null)
				IniFile.RemoveSettingIni("Culture", UP.SystemInformationUserName, string.Empty);
			else
				IniFile.SaveSettingIni<string>("Culture", UP.SystemInformationUserName, selectedCulture.Name, null);
		}

		private void wndAbout_Closed(object sender, EventArgs e)
		{
			// Splash windows are shown again only when the window was loaded, which pairs this
			// with the Loaded handler that hid them.
			if (this.IsLoaded)
			{
				wndSplash.AllWndSplashVisible(true);
			}
		}

		private void wndAbout_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Only a double-click that lands on the firm image reveals the hidden password box.
			if (e.OriginalSource == imgFirm)
			{
				pbxKnulli.Visibility = Visibility.Visible;
				pbxKnulli.Focus();
			}
		}

		private void pbxKnulli_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// Every change compares the whole entry, so the link hides again as soon as the text
			// stops matching.
			tbkUpdate.Visibility = pbxKnulli.Password == UpdatePassword ? Visibility.Visible : Visibility.Collapsed;
		}

		private void btnTextColor_Click(object sender, RoutedEventArgs e)
		{
			// This runs before IsOpen is set, so the change it triggers is ignored by the handler
			// below.
			dlgTextColor.SelectedColor = (Color) tbxUserName.Tag;
			dlgTextColor.IsOpen = true;
		}
		private void dlgTextColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			// Changes made while the dialog is closed are ignored, so only user picks update the
			// Tag.
			if (dlgTextColor.IsOpen)
			{
				tbxUserName.Tag = e.NewValue;
				
				if (e.NewValue == Colors.White)
					tbxUserName.Foreground = new SolidColorBrush(Colors.Black);
				else
					tbxUserName.Foreground = new SolidColorBrush(e.NewValue);
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		// Homepage link
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			// Marks the request handled after starting the URI as a process, so the hyperlink does
			// not also navigate.
			e.Handled = true;
		}

		// Specialbutton
		private void btnSpecial_Click(object sender, RoutedEventArgs e)
		{
			if (Special != null)
				Special();
		}
    }
}
