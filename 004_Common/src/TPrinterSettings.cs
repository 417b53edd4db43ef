using System;
using System.Printing;

namespace Common
{
  /// <summary>
  /// The printer settings that CPrintDlg saves from a print ticket and applies to one again. A null
  /// value means "not saved": the printer's own value stands.
  /// </summary>
  public struct TPrinterSettings
  {
    public string DeviceName;
    public InputBin? InputBin;
    public PageMediaSizeName? PageMediaSizeName;
    /// <summary>
    /// Page width and height in 1/96 inch, as PageMediaSize has them.
    /// </summary>
    public double? Width;
    public double? Height;
    public PageOrientation? PageOrientation;
    public int? PageResolutionX;
    public int? PageResolutionY;
    public PageQualitativeResolution? PageQualitativeResolution;
    public OutputColor? OutputColor;
  }
}
