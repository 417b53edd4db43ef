using System;

namespace Common
{
  /// <summary>
  /// Printer settings as the VB6 Printer object kept them; CPrintDlg.PrinterSettingsVB6ToPrinterSettings
  /// maps them to TPrinterSettings.
  /// </summary>
  public struct TPrinterSettingsVB6
  {
    public string DeviceName;
    /// <summary>
    /// The VB6 paper bin code (vbPRBN...), e.g. 4 = manual, 7 = automatic, 8 = tractor, 14 = cassette.
    /// </summary>
    public int PaperBin;
    /// <summary>
    /// The VB6 paper size code (vbPRPS...), e.g. 1 = Letter, 9 = A4.
    /// </summary>
    public int PaperSize;
  }
}
