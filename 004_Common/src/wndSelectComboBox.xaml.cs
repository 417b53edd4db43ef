/*
 * Offers a choice from a list of objects in a combo box and preselects the first item. The
 * constructor sets the description, title, items and a width limit given as a percentage of the
 * screen's working area. The limit is applied when the window loads, which also hides all splash
 * windows; they are shown again on close. OK sets DialogResult to true, while the Cancel handler
 * sets nothing in code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Management;
using Common;
using System.Windows.Interop;

namespace Common
{
    /// <summary>
    /// Interaction logic for wndSelectComboBox.xaml
    /// </summary>
    public partial class wndSelectComboBox : WindowWk
    {
        #region "public properties"

        /// <summary>
        /// If any step fails, the exception is reported, the window is closed and the exception is
        /// thrown again to the caller.
        /// </summary>
        public wndSelectComboBox(string aDescription, string aWindowTitle, List<object> aComboBoxItemList, int aMaxWidthPercent)
        {
            try
            {
                InitializeComponent();
                Description = aDescription;
                WindowTitle = aWindowTitle;
                ComboBoxItemList = aComboBoxItemList;
                MaxWidthPercent = aMaxWidthPercent;
            }
            catch (Exception exp)
            {
                UP.ExceptionHandler(exp);
                this.Close();
                throw exp;
            }
        }

        /// <summary>
        /// Limits the width to 80 percent of the working area.
        /// </summary>
        public wndSelectComboBox(string aDescription, string aWindowTitle, List<object> aComboBoxItemList)
            : this(aDescription, aWindowTitle, aComboBoxItemList, 80)
        {
        }

        public string WindowTitle
        {
            get { return Title; }
            // A null title falls back to the application product name.
            set { if (value == null) Title = UP.ApplicationProductName; else Title = value; }
        }

        public string Description
        {
            get { return tbkDescription.Text; }
            set { tbkDescription.Text = value; }
        }


        /// <summary>
        /// The getter returns a fresh list copied from the combo box items. The setter appends to
        /// any existing items rather than replacing them, and selects index 0 as soon as the first
        /// item is added.
        /// </summary>
        public List<object> ComboBoxItemList
        {
            get
            {
                List<object> ret = new List<object>();
                foreach (object elem in cbxSelect.Items) 
                    ret.Add(elem);
                return ret;
            }
            set
            {
                foreach (object elem in value)
                {
                    cbxSelect.Items.Add(elem);
                    if (cbxSelect.SelectedIndex < 0)
                    {
                        cbxSelect.SelectedIndex = 0;
                    }
                };
            }
        }


        private int maxWidthPercent;
        private int MaxWidthPercent
        {
            get { return maxWidthPercent; }
            set { maxWidthPercent = value; }
        }

        public object SelectedItem
        {
            get { return cbxSelect.SelectedItem; }
        }

        public int SelectedIndex
        {
            get { return cbxSelect.SelectedIndex; }
            set { cbxSelect.SelectedIndex = value; }
        }

        #endregion

        #region "private"
        #endregion






        private void wndSelectComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // For example, a working area 1920 pixels wide at 80 percent gives a MaxWidth of 1536.
            this.MaxWidth = Screen.FromWindow(this).WorkingArea.Width / 100d * MaxWidthPercent;
            wndSplash.AllWndSplashVisible(false);
        }

        private void wndSelectComboBox_Closed(object sender, EventArgs e)
        {
            // Splash windows are shown again only when IsLoaded is still true at the time of the
            // close.
            if (this.IsLoaded)
            {
                wndSplash.AllWndSplashVisible(true);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //nothing to do
        }
    }
}
