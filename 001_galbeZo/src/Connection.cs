using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Upat5;

namespace galbeZo
{
  /// <summary>
  /// The program's remote control, since the main window hides itself once loaded. A TCP listener
  /// on the loopback address takes one command per line and answers each with one line, "OK ..."
  /// or "ERROR ...". Only data sends more: after "OK n sides" come n lines, one per recorded frame.
  /// Every command runs on the window's Dispatcher, like a menu click.
  /// </summary>
  public class Connection
  {
    public const int Port = 62760;

    private MainWindow Window;
    private TcpListener Listener;
    private List<TcpClient> Clients = new List<TcpClient>();
    private bool Stopped = false;

    /// <summary>
    /// Starts listening at once; a background thread accepts the clients.
    /// </summary>
    public Connection(MainWindow aWindow)
    {
      Window = aWindow;
      Listener = new TcpListener(IPAddress.Loopback, Port);
      Listener.Start();
      Thread lThread = new Thread(Accept);
      lThread.IsBackground = true;
      lThread.Name = "Connection.Accept";
      lThread.Start();
    }

    /// <summary>
    /// Ends listening and closes every client; called when the window closes.
    /// </summary>
    public void Stop()
    {
      lock (Clients)
      {
        Stopped = true;
        Listener.Stop();
        foreach (TcpClient lClient in Clients)
        {
          lClient.Close();
        }
        Clients.Clear();
      }
    }

    private void Accept()
    {
      try
      {
        while (true)
        {
          TcpClient lClient = Listener.AcceptTcpClient();
          lock (Clients)
          {
            if (Stopped)
            {
              lClient.Close();
              return;
            }
            Clients.Add(lClient);
          }
          Thread lThread = new Thread(() => Serve(lClient));
          lThread.IsBackground = true;
          lThread.Name = "Connection.Client";
          lThread.Start();
        }
      }
      catch (Exception)
      {
        // Listener.Stop() ends AcceptTcpClient with an exception; that ends the thread.
      }
    }

    private void Serve(TcpClient aClient)
    {
      try
      {
        NetworkStream lStream = aClient.GetStream();
        StreamReader lReader = new StreamReader(lStream, Encoding.UTF8);
        StreamWriter lWriter = new StreamWriter(lStream, new UTF8Encoding(false));
        string lLine;
        while ((lLine = lReader.ReadLine()) != null)
        {
          string[] lArgs = lLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
          CMWFF[] lFrames = null;
          List<int> lSides = new List<int>();
          string lReply = Window.Dispatcher.Invoke(() => Command(lArgs, ref lFrames, lSides));
          lWriter.WriteLine(lReply);
          if (lFrames != null)
          {
            WriteFrames(lWriter, lFrames, lSides);
          }
          lWriter.Flush();
        }
      }
      catch (Exception)
      {
        // The client went away or Stop() closed it.
      }
      finally
      {
        lock (Clients)
        {
          Clients.Remove(aClient);
        }
        aClient.Close();
      }
    }

    /// <summary>
    /// Runs one command on the Dispatcher thread and returns its reply line. For data it hands out
    /// the recorded frames and the sides to write; the lines are written off the Dispatcher thread.
    /// </summary>
    private string Command(string[] aArgs, ref CMWFF[] aFrames, List<int> aSides)
    {
      try
      {
        // A command queued before the window closed finds Main shut down.
        if (Stopped)
        {
          return "ERROR closed";
        }
        string lCommand = aArgs.Length > 0 ? aArgs[0] : "";
        if (lCommand == "frequency_set" ? aArgs.Length != 2 : aArgs.Length != 1)
        {
          return "ERROR usage: start|stop|info|search|disable|enable|pressure_coeff|frequency|frequency_set <n>|data";
        }
        switch (lCommand)
        {
          // As the menu offers them: start only when not recording, stop only while recording; stop fetches lost frames again.
          case "start":
            if (Window.Main.RecMode == TMode.Aufnahme)
            {
              return "ERROR recording; stop first";
            }
            return Window.Start() ? "OK" : "ERROR Not found.";
          case "stop":
            if (Window.Main.RecMode != TMode.Aufnahme)
            {
              return "ERROR not recording";
            }
            Window.Main.Stop();
            return "OK";
          case "info":
            return ("OK " + string.Join(" | ", Window.Info(Window.MNU_Info))).TrimEnd();
          case "search":
            Window.Main.Upat5.SearchUpat5(true);
            return "OK";
          case "disable":
            Window.DisableEnableWlanMenuItem();
            if (!Window.MNU_DisableWlanDevice.IsEnabled)
            {
              return "ERROR disable is not offered now";
            }
            Window.Main.Upat5.DisableWlanDevice();
            return "OK";
          case "enable":
            Window.DisableEnableWlanMenuItem();
            if (!Window.MNU_EnableWlanDevice.IsEnabled)
            {
              return "ERROR enable is not offered now";
            }
            Window.Main.Upat5.EnableWlanDevice();
            return "OK";
          case "pressure_coeff":
            return "OK " + Window.Main.pressure_coeff_().ToString(CultureInfo.InvariantCulture);
          case "frequency":
            return "OK " + Window.Main.frequency_().ToString(CultureInfo.InvariantCulture);
          case "frequency_set":
            int lFrequency;
            if (!int.TryParse(aArgs[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out lFrequency))
            {
              return "ERROR not a whole number: " + aArgs[1];
            }
            // frequency_set drops the buffer, so it must not hit a running recording.
            if (Window.Main.RecMode == TMode.Aufnahme)
            {
              return "ERROR recording; stop first";
            }
            Window.Main.frequency_set(lFrequency);
            return "OK " + Window.Main.frequency_().ToString(CultureInfo.InvariantCulture);
          case "data":
            // As MNU_Info: a side counts only when its IIC is correct.
            for (int i = 0; i < P.IIC; i++)
            {
              if (P.IsIIcCorrect(i, Window.Main.Messung.IIcLRZ[i]))
              {
                aSides.Add(i);
              }
            }
            aFrames = new CMWFF[Window.Main.Messung.MWFFArrLastIdx + 1];
            for (int j = 0; j < aFrames.Length; j++)
            {
              aFrames[j] = Window.Main.Messung.MWFFArr[j];
            }
            return "OK " + aFrames.Length + " " + (aSides.Count > 0 ? string.Join(",", aSides) : "none");
          default:
            return "ERROR unknown command: " + lCommand;
        }
      }
      catch (Exception exc)
      {
        aFrames = null;
        return "ERROR " + exc.Message.Replace("\r", " ").Replace("\n", " ");
      }
    }

    /// <summary>
    /// One line per frame: the index, then the raw values (0..1023) of each side in aSides.
    /// </summary>
    private static void WriteFrames(TextWriter aWriter, CMWFF[] aFrames, List<int> aSides)
    {
      StringBuilder lLine = new StringBuilder();
      for (int j = 0; j < aFrames.Length; j++)
      {
        lLine.Clear();
        lLine.Append(j);
        foreach (int lSide in aSides)
        {
          foreach (UInt16 lWert in aFrames[j].MWF[lSide].MW)
          {
            lLine.Append(' ').Append(lWert);
          }
        }
        aWriter.WriteLine(lLine.ToString());
      }
    }
  }
}
