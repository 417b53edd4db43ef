using System.ComponentModel;

namespace Common
{
  /// <summary>
  /// Base of the program's main window. It makes itself UP.WindowMain, the owner of the notes,
  /// dialogs and splash windows, and it fixes where every WindowWk window of the program keeps its
  /// WindowWkSettings (CommonWindowWkSettings).
  /// </summary>
  public class WindowMainWk : WindowWk
  {
    /// <summary>
    /// UP.WindowMain is set before the derived window's constructor runs, so the dialogs shown
    /// while it builds its objects already have their owner.
    /// </summary>
    public WindowMainWk()
    {
      UP.WindowMain = this;
    }

    /// <summary>
    /// Sets the static flags that WindowWk reads when it restores and saves a window's placement.
    /// Set in the main window's XAML, the value is in place before the main window and every
    /// later window restore their settings.
    /// </summary>
    [Category("WindowWkSettings")]
    [Browsable(true)]
    [Description("Legt fest, wo alle von WindowWk abgeleiteten Fenster ihre WindowWkSettings speichern.")]
    [DefaultValue(WindowWkSettings.User | WindowWkSettings.ExeFileName)]
    public WindowWkSettings CommonWindowWkSettings
    {
      get { return commonWindowWkSettings; }
      set { commonWindowWkSettings = value; }
    }
  }
}
