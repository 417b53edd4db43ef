/*
 * Moves printer choices between a saved TPrinterSettings record and WPF print queues, tickets and
 * the print dialog. ShowDialog finds the queue named in the settings and clones its default
 * ticket. PrinterSettingsToPrintTicket copies in the saved values it can match against the
 * printer's capabilities, and after confirmation GetPrinterSettings reads the ticket back. The
 * confirmed dialog is kept in AktPrintDilaog, and GetDefaultPrinterSettings returns an unfilled
 * record unless the last ShowDialog call was confirmed. SetPrinterSettings writes settings
 * straight into a queue's user ticket, and PrinterSettingsVB6ToPrinterSettings turns numeric bin
 * and paper codes into a settings record checked against a queue's capabilities.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Controls;

namespace Common
{
  public class CPrintDlg
  {
    //-------------------------------------------------------------------------
    private PrintDialog AktPrintDilaog;

    //-------------------------------------------------------------------------
    public void PrinterSettingsToPrintTicket(TPrinterSettings aSettings, PrintTicket aTicket, PrintCapabilities aCapabilities)
    {
      //---------------------------------
      // Aufruf Dialog: ApplicationRun-OUT: PageMediaSize=C Other Metric Envelope
      //       hier wird C-Metric Envelope incl. Höhe/Breite aus dem vorherigen Druckauftrag genommen 
      //       und liegt natürlich außerhalb der Capabilties. also wird ein custem Format erzeugt.
      //---------------------------------

      if (aSettings.InputBin.HasValue && aCapabilities.InputBinCapability.Contains(aSettings.InputBin.Value))
      {
        // A saved tray is applied only when the printer lists it among its input bins; otherwise
        // the ticket keeps its own tray. Orientation and colour below follow the same rule.
        aTicket.InputBin = aSettings.InputBin;
      }

      //--------------------------

      if (aSettings.PageMediaSizeName.HasValue)
      {
        // The saved paper name is looked up in the capability list so the ticket gets the
        // printer's own entry with its width and height. If no entry matches, the ticket keeps the
        // page size it already had.
        foreach (PageMediaSize x in aCapabilities.PageMediaSizeCapability)
        {
          if (x.PageMediaSizeName == aSettings.PageMediaSizeName)
          {
            aTicket.PageMediaSize = x;
            break;
          }
        }
      }
      // Correcting the size needs a saved width and height that are both set and nonzero, and a
      // page size on the ticket; otherwise the page size from the step above stands.
      if ((aSettings.Width == null) || (aSettings.Width == 0) || (aSettings.Height == null) || (aSettings.Height == 0) || (aTicket.PageMediaSize == null))
      {
      }
      else
      {
        PageMediaSize pageMediaSize = aTicket.PageMediaSize;
        // Example: a saved ISOA4 of 800 by 1100, checked against a capability A4 entry of about
        // 793.7 by 1122.5, fails the width test, so the ticket gets a new ISOA4 size of 800 by
        // 1100. Equal name, width and height keep the capability entry.
        if ( (pageMediaSize.PageMediaSizeName == aSettings.PageMediaSizeName) 
          && (aSettings.Width == pageMediaSize.Width) 
          && (aSettings.Height == pageMediaSize.Height))
        {
          // OK 
        }
        else
        {
          // The saved width and height replace the capability entry here, so a size from an
          // earlier job that lies outside the capabilities still reaches the ticket as a custom
          // size; a custom paper without a name is built from width and height alone.
          if (aSettings.PageMediaSizeName.HasValue)
            aTicket.PageMediaSize = new PageMediaSize(aSettings.PageMediaSizeName.Value, aSettings.Width.Value, aSettings.Height.Value);
          else
            aTicket.PageMediaSize = new PageMediaSize(aSettings.Width.Value, aSettings.Height.Value);
        }
      }
      if (aSettings.PageOrientation.HasValue && aCapabilities.PageOrientationCapability.Contains(aSettings.PageOrientation.Value))
      {
        aTicket.PageOrientation = aSettings.PageOrientation;
      }
      if ((aSettings.PageQualitativeResolution.HasValue) || (aSettings.PageResolutionX.HasValue) || (aSettings.PageResolutionY.HasValue))
      {
        // An entry is taken only when its qualitative value, X and Y all equal the saved ones,
        // with null equal only to null. If no entry matches, the ticket's resolution is left
        // unchanged.
        foreach (PageResolution x in aCapabilities.PageResolutionCapability)
        {
          if ((x.QualitativeResolution == aSettings.PageQualitativeResolution) && (x.X == aSettings.PageResolutionX) && (x.Y == aSettings.PageResolutionY))
          {
            aTicket.PageResolution = x;
            break;
          }
        }
      }
      if (aSettings.OutputColor.HasValue && aCapabilities.OutputColorCapability.Contains(aSettings.OutputColor.Value))
      {
        aTicket.OutputColor = aSettings.OutputColor;
      }

    }

    //-------------------------------------------------------------------------
    public TPrinterSettings GetPrinterSettings(string aPrinterName, PrintTicket aPrintTicket)
    {
      // A null ticket yields this record with every field unset, the device name included.
      TPrinterSettings myPrinterSettings = new TPrinterSettings();

      if (aPrintTicket != null)
      {
        myPrinterSettings.DeviceName = aPrinterName;
        myPrinterSettings.InputBin = aPrintTicket.InputBin;
        // Width and height come from the same page size as the name, so a custom size set by
        // PrinterSettingsToPrintTicket comes back with its own dimensions.
        myPrinterSettings.PageMediaSizeName = aPrintTicket.PageMediaSize == null ? null : aPrintTicket.PageMediaSize.PageMediaSizeName;
        myPrinterSettings.Width = aPrintTicket.PageMediaSize == null ? null : aPrintTicket.PageMediaSize.Width;
        myPrinterSettings.Height = aPrintTicket.PageMediaSize == null ? null : aPrintTicket.PageMediaSize.Height;
        myPrinterSettings.PageOrientation = aPrintTicket.PageOrientation;
        // The resolution values stay null when the ticket carries no resolution.
        myPrinterSettings.PageResolutionX = aPrintTicket.PageResolution == null ? null : aPrintTicket.PageResolution.X;
        myPrinterSettings.PageResolutionY = aPrintTicket.PageResolution == null ? null : aPrintTicket.PageResolution.Y;
        myPrinterSettings.OutputColor = aPrintTicket.OutputColor;
        myPrinterSettings.PageQualitativeResolution = aPrintTicket.PageResolution == null ? null : aPrintTicket.PageResolution.QualitativeResolution;
      }

      return myPrinterSettings;
    }

    //-------------------------------------------------------------------------
    public TPrinterSettings GetDefaultPrinterSettings()
    {
      TPrinterSettings myPrinterSettings = new TPrinterSettings();
      // Only a dialog kept by a confirmed ShowDialog call supplies a device.
      if (AktPrintDilaog != null)
      {
        myPrinterSettings.DeviceName = AktPrintDilaog.PrintQueue.FullName;
        PrintTicket printTicket = null;
        try
        {
          // The settings come from the queue's default ticket, not from the ticket confirmed in
          // the dialog, so changes made only in the dialog do not appear here.
          printTicket = AktPrintDilaog.PrintQueue.DefaultPrintTicket;
          return GetPrinterSettings(myPrinterSettings.DeviceName, printTicket);
        }
        catch (Exception ex)
        {
          // A driver that throws while giving its default ticket is reported to the user and
          // logged. The record is then returned with only the device name filled.
          UP.BenutzerHinweis(Res.Der_Druckertreiber_für_den_Drucker_x_liefert_kein_DefaultPrintTicket_usw, myPrinterSettings.DeviceName);
          UP.LogError(LogMode.StdLogFile, ex.Message);
          return myPrinterSettings;
        }
      }
      else
      {
        return myPrinterSettings;
      }
    }

    //-------------------------------------------------------------------------
    public bool SetPrinterSettings(TPrinterSettings aSettings)
    {
      try
      {
        // The queue is found by the saved device name; when none is found the method falls through
        // to return false.
        PrintQueue printQueue = UP.GetPrintQueue(aSettings.DeviceName);
        if (printQueue != null)
        {
          PrintTicket printTicket = null;
          try
          {
            printTicket = printQueue.DefaultPrintTicket;
          }
          catch (Exception ex)
          {
            UP.BenutzerHinweis(Res.Der_Druckertreiber_für_den_Drucker_x_liefert_kein_DefaultPrintTicket_usw, printQueue.Name);
            UP.LogError(LogMode.StdLogFile, ex.Message);
            return false;
          }
          // Tray, orientation and colour are copied whenever they differ, so an unset value in the
          // settings also replaces a set value on the ticket with null.
          if (aSettings.InputBin != printTicket.InputBin)
          {
            printTicket.InputBin = aSettings.InputBin;
          }
          // Paper is replaced when a name is saved and the ticket has no size or a different name.
          // The new size is built from the name alone, so the saved width and height are not
          // written here.
          if (aSettings.PageMediaSizeName.HasValue 
            && !((printTicket.PageMediaSize != null) 
            &&   (aSettings.PageMediaSizeName == printTicket.PageMediaSize.PageMediaSizeName)))
          {
            printTicket.PageMediaSize = new PageMediaSize(aSettings.PageMediaSizeName.Value);
          }
          if (aSettings.PageOrientation != printTicket.PageOrientation)
          {
            printTicket.PageOrientation = aSettings.PageOrientation;
          }
          // Resolution is replaced only when a qualitative value is saved, the ticket already has
          // a resolution, and that resolution's qualitative value differs. A ticket without any
          // resolution is left as it is.
          if (aSettings.PageQualitativeResolution.HasValue
            && !((printTicket.PageResolution == null)
            || (aSettings.PageQualitativeResolution == printTicket.PageResolution.QualitativeResolution)))
          {
            printTicket.PageResolution = new PageResolution(aSettings.PageQualitativeResolution.Value);
          }
          if (aSettings.OutputColor != printTicket.OutputColor)
          {
            printTicket.OutputColor = aSettings.OutputColor;
          }
          // The edited ticket becomes the queue's user ticket.
          printQueue.UserPrintTicket = printTicket;
          // Commit stores the changed user ticket on the queue; an exception here or anywhere
          // above in the outer try turns into false.
          printQueue.Commit();
          return true;
        }
      }
      catch (Exception ex)
      {
        // The exception is handed to UP.Dummy and the method returns false, so callers see only
        // the boolean.
        UP.Dummy(ex);
      }

      return false;
    }
    //-------------------------------------------------------------------------
    public PrintDialog ShowDialog(
      Window aOwner, 
      ref TPrinterSettings aSettings, 
      bool   aShowDlg, 
      uint aPages, 
      GetPrintTicketDelegate aGetPrintTicket,
      PrintQueue             aDefaultPrintQueue,
      bool aTest)
    {
      // A new dialog is built on each call, and AktPrintDilaog is replaced only at the end.
      PrintDialog MyPrintDilaog = new PrintDialog();


      MyPrintDilaog.PageRangeSelection = System.Windows.Controls.PageRangeSelection.AllPages;
      // The page range runs from 1 to aPages and starts set to all pages.
      MyPrintDilaog.MinPage = 1;
      MyPrintDilaog.MaxPage = aPages;

      // The saved device name decides the branch. A queue found by that name gets the saved
      // settings applied; otherwise the given default queue or the local default queue is used.
      PrintQueue MyPrintQueue =UP.GetPrintQueue(aSettings.DeviceName);

      if (MyPrintQueue != null)
      {
        MyPrintDilaog.PrintQueue = MyPrintQueue;

        // The default ticket is cloned so the saved settings change only this dialog's ticket, not
        // the queue's default. A driver without a default ticket is reported, and the dialog then
        // starts with its own ticket, without the saved settings.
        PrintTicket ticket = null;
        try
        {
          ticket = MyPrintQueue.DefaultPrintTicket.Clone();
        }
        catch (Exception ex)
        {
          UP.BenutzerHinweis(Res.Der_Druckertreiber_für_den_Drucker_x_liefert_kein_DefaultPrintTicket_usw, MyPrintQueue.Name);
          UP.LogError(LogMode.StdLogFile, ex.Message);
        }
        if (ticket != null)
        {
          // Capabilities are read from the same queue so PrinterSettingsToPrintTicket only matches
          // trays, sizes, orientations, resolutions and colours that this printer reports.
          PrintCapabilities Caps = MyPrintQueue.GetPrintCapabilities();

          PrinterSettingsToPrintTicket(aSettings, ticket, Caps);

          MyPrintDilaog.PrintTicket = ticket;
        }
      }
      else // DefaultDrucker
      {
        // When no queue exists for the saved name, the caller's default queue takes precedence
        // over the local print server's default.
        if (aDefaultPrintQueue != null)
        {
          MyPrintDilaog.PrintQueue = aDefaultPrintQueue;
        }
        else
        {
          MyPrintDilaog.PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
        }

        if (aGetPrintTicket != null)
        {
          // The delegate supplies the ticket for the fallback queue, and the saved settings are
          // not applied in this branch. A null result leaves the dialog's own ticket.
          PrintTicket ticket = aGetPrintTicket(MyPrintDilaog.PrintQueue);
          
          if (ticket != null)
          {
            MyPrintDilaog.PrintTicket = ticket;
          }
        }
      }

      // R starts true, so with aShowDlg false the settings are read back from the prepared ticket
      // without showing anything.
      bool? R = true;

      if (aTest)
      {
        var x = MyPrintDilaog.PrintTicket.PageMediaSize;
        // Test mode logs the saved size and the size the dialog starts with, passed through
        // UP.Dpi96ToMM and labelled mm, so they can be compared with the OUT lines after
        // confirmation.
        UP.SilentLog("Settings: Drucker:{0} Papierformat={1} Breite={2} Höhe={3}", aSettings.DeviceName,
          aSettings.PageMediaSizeName == null ? "null" : aSettings.PageMediaSizeName.ToString(),
          aSettings.Width == null ? "null" : UP.Dpi96ToMM(aSettings.Width.Value).ToString() + "mm",
          aSettings.Height == null ? "null" : UP.Dpi96ToMM(aSettings.Height.Value).ToString() + "mm");

        if (x != null)
        {
          UP.SilentLog("PrintDialog-IN: Papierformat={0} Breite={1} Höhe={2}",
            x.PageMediaSizeName == null ? "null" : x.PageMediaSizeName.ToString(),
            x.Width == null ? "null" : UP.Dpi96ToMM(x.Width.Value).ToString() + "mm",
            x.Height == null ? "null" : UP.Dpi96ToMM(x.Height.Value).ToString() + "mm");
        }
      }
      if (aShowDlg)
      {
        R = MyPrintDilaog.ShowDialog(aOwner);
      }
      if (R == true)
      {
        // On confirmation the ref settings are replaced wholesale from the dialog's queue and
        // ticket, so any value the ticket lacks comes back null.
        aSettings = GetPrinterSettings(MyPrintDilaog.PrintQueue.FullName, MyPrintDilaog.PrintTicket);


        if (aTest)
        {
          var x = MyPrintDilaog.PrintTicket.PageMediaSize;
          if (x != null)
          {
            UP.SilentLog("PrintDialog-OUT: Papierformat={0} Breite={1} Höhe={2}",
              x.PageMediaSizeName == null ? "null" : x.PageMediaSizeName.ToString(),
              x.Width == null ? "null" : UP.Dpi96ToMM(x.Width.Value).ToString() + "mm",
              x.Height == null ? "null" : UP.Dpi96ToMM(x.Height.Value).ToString() + "mm");
          }

          UP.SilentLog("-> Settings: Drucker={0} Papierformat={1} Breite={2} Höhe={3}", aSettings.DeviceName,
             aSettings.PageMediaSizeName == null ? "null" : aSettings.PageMediaSizeName.ToString(),
             aSettings.Width == null ? "null" : UP.Dpi96ToMM(aSettings.Width.Value).ToString() + "mm",
             aSettings.Height == null ? "null" : UP.Dpi96ToMM(aSettings.Height.Value).ToString() + "mm");


          UP.SilentLog(" ");
        }

        // Keeping the confirmed dialog lets GetDefaultPrinterSettings read its queue later. A
        // cancelled or closed dialog clears the field, and since the field is returned, null means
        // not confirmed.
        AktPrintDilaog = MyPrintDilaog;
      }
      else
      {
        AktPrintDilaog = null;
      }
      return AktPrintDilaog;
    }


    //-------------------------------------------------------------------------
    public TPrinterSettings PrinterSettingsVB6ToPrinterSettings(PrintQueue aPq, TPrinterSettingsVB6 aVB6PS)
    {
      TPrinterSettings aPS = new TPrinterSettings();

      // Capabilities are read once and used for both the tray and the paper checks.
      PrintCapabilities Caps = aPq.GetPrintCapabilities();

      // The device name comes from the old record, not from aPq, so the two can differ.
      aPS.DeviceName = aVB6PS.DeviceName;

      System.Collections.ObjectModel.ReadOnlyCollection<InputBin> InputBins = Caps.InputBinCapability;

      // Each listed code maps to one InputBin, set only if the printer reports that bin. Codes 5,
      // 6 and any other code set no bin here.
      switch (aVB6PS.PaperBin)
      {
        case 4:
          if (InputBins.Contains(InputBin.Manual))
          {
            aPS.InputBin = InputBin.Manual;
          }
          break;
        case 7:
          if (InputBins.Contains(InputBin.AutoSheetFeeder))
          {
            aPS.InputBin = InputBin.AutoSheetFeeder;
          }
          break;
        case 8:
          if (InputBins.Contains(InputBin.Tractor))
          {
            aPS.InputBin = InputBin.Tractor;
          }
          break;
        case 14:
          if (InputBins.Contains(InputBin.Cassette))
          {
            aPS.InputBin = InputBin.Cassette;
          }
          break;
        // Rohpapier,--., dbAutoSelect
        case 5:
        case 6:
        default:
          break;
      }

      // When no bin was chosen, either from an unlisted code or an unsupported bin, AutoSelect is
      // used if the printer reports it; otherwise InputBin stays null. Example: code 7 on a
      // printer without AutoSheetFeeder but with AutoSelect ends as AutoSelect.
      if (aPS.InputBin == null)
      {
        if (InputBins.Contains(InputBin.AutoSelect))
        {
          aPS.InputBin = InputBin.AutoSelect;
        }
      }

      string s = string.Empty;
      // Each listed code selects a PageMediaSizeName written out as its enum name. Codes without a
      // case, such as 4 or 13, leave s unchanged.
      switch (aVB6PS.PaperSize)
      {
        case 1:
          s = PageMediaSizeName.NorthAmericaLetter.ToString(); break;
        case 2:
          s = PageMediaSizeName.NorthAmericaLetter.ToString(); break;
        case 3:
          s = PageMediaSizeName.NorthAmericaTabloid.ToString(); break;
        case 5:
          s = PageMediaSizeName.NorthAmericaLegal.ToString(); break;
        case 6:
          s = PageMediaSizeName.NorthAmericaStatement.ToString(); break;
        case 7:
          s = PageMediaSizeName.NorthAmericaExecutive.ToString(); break;
        case 8:
          s = PageMediaSizeName.ISOA3.ToString(); break;
        case 9:
          s = PageMediaSizeName.ISOA4.ToString(); break;
        case 10:
          s = PageMediaSizeName.ISOA4.ToString(); break;
        case 11:
          s = PageMediaSizeName.ISOA5.ToString(); break;
        case 12:
          s = PageMediaSizeName.ISOB4.ToString(); break;
        case 14:
          s = PageMediaSizeName.OtherMetricFolio.ToString(); break;
        case 15:
          s = PageMediaSizeName.NorthAmericaQuarto.ToString(); break;
        case 16:
          s = PageMediaSizeName.NorthAmerica10x14.ToString(); break;
        case 17:
          s = PageMediaSizeName.NorthAmerica11x17.ToString(); break;
        case 18:
          s = PageMediaSizeName.NorthAmericaNote.ToString(); break; 
        case 19:
          s = PageMediaSizeName.NorthAmericaNumber9Envelope.ToString(); break; 
        case 20:
          s = PageMediaSizeName.NorthAmericaNumber10Envelope.ToString(); break; 
        case 21:
          s = PageMediaSizeName.NorthAmericaNumber11Envelope.ToString(); break; 
        case 22:
          s = PageMediaSizeName.NorthAmericaNumber12Envelope.ToString(); break; 
        case 23:
          s = PageMediaSizeName.NorthAmericaNumber14Envelope.ToString(); break;
        case 24:
          s = PageMediaSizeName.NorthAmericaCSheet.ToString(); break; 
        case 25:
          s = PageMediaSizeName.NorthAmericaDSheet.ToString(); break; 
        case 26:
          s = PageMediaSizeName.NorthAmericaESheet.ToString(); break; 
        case 27:
          s = PageMediaSizeName.ISODLEnvelope.ToString(); break; 
        case 28:
          s = PageMediaSizeName.ISOC3Envelope.ToString(); break; 
        case 29:
          s = PageMediaSizeName.ISOC4Envelope.ToString(); break; 
        case 30:
          s = PageMediaSizeName.ISOC5Envelope.ToString(); break; 
        case 31:
          s = PageMediaSizeName.ISOC6Envelope.ToString(); break; 
        case 32:
          s = PageMediaSizeName.ISOC6C5Envelope.ToString(); break; 
        case 33:
          s = PageMediaSizeName.ISOB4Envelope.ToString(); break; 
        case 34:
          s = PageMediaSizeName.ISOB5Envelope.ToString(); break;  
        case 36:
          s = PageMediaSizeName.OtherMetricItalianEnvelope.ToString(); break; 
        case 37:
          s = PageMediaSizeName.NorthAmericaMonarchEnvelope.ToString(); break; 
        case 38:
          s = PageMediaSizeName.NorthAmericaPersonalEnvelope.ToString(); break; 
        case 40:
          s = PageMediaSizeName.NorthAmericaGermanStandardFanfold.ToString(); break; 
        case 41:
          s = PageMediaSizeName.NorthAmericaGermanLegalFanfold.ToString(); break; 
      }
      ReadOnlyCollection<PageMediaSize> MediaSizes = Caps.PageMediaSizeCapability;

      // The first capability entry whose name matches, compared as strings, gives the page size
      // with its width and height.
      foreach (var y in MediaSizes)
      {
        // Example: code 9 gives "ISOA4", and a printer listing ISOA4 supplies the name with its
        // width and height. If nothing matches, the name, width and height stay null while the bin
        // and device name are still returned.
        if (y.PageMediaSizeName.ToString() == s)
        {
          aPS.PageMediaSizeName = y.PageMediaSizeName;
          aPS.Width = y.Width;
          aPS.Height = y.Height;
          break;
        }
      }

      return aPS;
    }
  }
}
