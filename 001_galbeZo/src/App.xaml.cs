using System.Windows;

namespace galbeZo
{
  /// <summary>
  /// The program's start: opens MainWindow (StartupUri); Upat5.Main's constructor calls UP.Init.
  /// </summary>
  public partial class App : Application
  {
  }
}
