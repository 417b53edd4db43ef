/*
 * Modal text-input dialog. The constructor sets description, title and default text. Loaded limits
 * the size to a share of the screen's working area and hides splash windows, and Closed shows them
 * again. OK closes with DialogResult true only when the Validate event accepts the input, and
 * otherwise it beeps and stays open. InputPassword swaps the plain text box for a password box and
 * carries the text over, and InputBox wraps construction, ShowDialog and disposal in one call.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
  /// <summary>
  /// Interaktionslogik für wndInput.xaml
  /// </summary>
  public partial class wndInput : WindowWk
  {
    public delegate bool ValidateEventHandler(string aInput);

    #region log + ...
    #region Instance
    private bool inputPassword = false;
    private int MaxWidthPercent { get; set; }
    #endregion
    #endregion

    #region construct + init + destruct
    #region public wndInput
    public wndInput(string aDescription, string aWindowTitle, string aDefault, int aMaxWidthPercent)
    {
      try
      {
        InitializeComponent();
        Description = aDescription;
        WindowTitle = aWindowTitle;
        Input = aDefault;
        MaxWidthPercent = aMaxWidthPercent;
      }
      catch (Exception ex)
      {
        // Reports the error through UP, closes the half-built window and rethrows to the caller.
        UP.ExceptionHandler(ex);
        Close();
        throw ex;
      }
    }
    public wndInput(string aDescription, string aWindowTitle, string aDefault) : this(aDescription, aWindowTitle, aDefault, 80) { }
    #endregion
    #endregion

    #region public string WindowTitle {...}
    public string WindowTitle
    {
      get { return Title; }
      set
      {
        // null falls back to UP.ApplicationProductName.
        Title = (value == null) ? UP.ApplicationProductName : value;
      }
    }
    #endregion

    #region public string Description {...}
    public string Description
    {
      get { return tbkDescription.Text; }
      set { tbkDescription.Text = value; }
    }
    #endregion

    #region public string Input {...}
    public string Input
    {
      get
      {
        // Reads whichever box is active, so Input matches the current mode.
        if (inputPassword) { return pwxInput.Password; } else { return tbxInput.Text; }
      }
      set
      {
        if (inputPassword) { pwxInput.Password = value; } else { tbxInput.Text = value; }
      }
    }
    #endregion

    #region public bool InputPassword {...}
    public bool InputPassword
    {
      get
      {
        return inputPassword;
      }
      set
      {
        // Only a real change copies the text across. The inactive box is Hidden, not Collapsed, so
        // both keep the same place in the layout.
        if (value != inputPassword)
        {
          if (value)
          {
            pwxInput.Password = tbxInput.Text;
            pwxInput.Visibility = Visibility.Visible;
            tbxInput.Visibility = Visibility.Hidden;
          }
          else
          {
            tbxInput.Text = pwxInput.Password;
            tbxInput.Visibility = Visibility.Visible;
            pwxInput.Visibility = Visibility.Hidden;
          }
          inputPassword = value;
        }
      }
    }

    #endregion

    #region wndInput_Loaded  +  wndInput_Closed
    private void wndInput_Loaded(object sender, RoutedEventArgs e)
    {
      // Example: a working area 1920 wide at 80 % gives a MaxWidth of 1536. The text box may grow
      // to 80 % of the working-area height.
      MaxWidth = Screen.FromWindow(this).WorkingArea.Width / 100.0 * MaxWidthPercent;
      // MaxHeight auch bezogen auf die heutigen Displays setz
      tbxInput.MaxHeight = Screen.FromWindow(this).WorkingArea.Height * 0.8;
      wndSplash.AllWndSplashVisible(false);
      tbxInput.Focus();
    }

    private void wndInput_Closed(object sender, EventArgs e)
    {
      // Shows splash windows again only if IsLoaded is still true here, pairing this with the hide
      // in Loaded.
      if (IsLoaded)
      {
        wndSplash.AllWndSplashVisible(true);
      }
    }
    #endregion

    public event ValidateEventHandler Validate;

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      // With no handler OK always succeeds. With several handlers, only the last handler's return
      // value decides.
      if (Validate != null && !Validate(Input))
      {
        UP.Bleep(BleepMode.Error);
      }
      else
      {
        DialogResult = true;
      }
    }

    #region InputBox
    /// <summary>
    /// Returns the text box content after OK, and null on cancel, on closing without OK, or on any
    /// exception reported through UP.ExceptionHandler, so null alone does not tell cancel from
    /// failure. The using disposes the window in every case.
    /// </summary>
    public static string InputBox(Window aOwner, string aDescription, string aWindowTitle, string aDefault, int aMaxWidthPercent = 80)
    {
      try
      {
        using (wndInput wndInput = new wndInput(aDescription, aWindowTitle, aDefault, aMaxWidthPercent))
        {
          bool? DialogResult = wndInput.ShowDialog(aOwner);
          if (DialogResult == true)
          {
            return wndInput.tbxInput.Text;
          }
          else
          {
            return null;
          }
        }
      }
      catch (Exception ex)
      {
        UP.ExceptionHandler(ex);
        return null;
      }
    }
    #endregion
  }
}
