/*
 * Reads key=value lines from an INI file next to the executable, can write a fixed IPv4 address
 * and subnet mask into one interface's TCP/IP registry key, and then restarts a named network
 * adapter through PowerShell. Main parses the file, writes the registry values and builds the
 * command. Execute runs the child process and reports success by its exit code, passing back the
 * captured output. A missing file, a missing adapter name or an exception is printed and then
 * waits for a key.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SetNetworkParameters
{
  class Program
  {
    static void Main(string[] args)
    {
      try
      {
        // The INI path is built from the entry assembly's folder rather than the working
        // directory, so the file is found even when the program is started from elsewhere.
        string iniPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "SetNetworkParameters.ini");

        string guid = string.Empty;
        string ipAddress = string.Empty;
        string subnetMask = string.Empty;
        string restartNetAdapterName = string.Empty;
        if (File.Exists(iniPath))
        {
          foreach (var line in File.ReadAllLines(iniPath))
          {
            if (line.StartsWith("Guid"))
            {
              guid = line.Substring("Guid=".Length);
            }
            else if (line.StartsWith("IPAddress"))
            {
              ipAddress = line.Substring("IPAddress=".Length);
            }
            else if (line.StartsWith("SubnetMask"))
            {
              subnetMask = line.Substring("SubnetMask=".Length);
            } else if (line.StartsWith("RestartNetAdapterName"))
            {
              restartNetAdapterName = line.Substring("RestartNetAdapterName=".Length);
            } else {
              // empty or commented lines are ignored
            }
          }
          // The adapter name decides whether anything runs. Without it, the message reports that
          // not all parameters were found, even if the other three are present.
          if (!string.IsNullOrWhiteSpace(restartNetAdapterName))
          {
            System.Console.WriteLine("RestartNetAdapterName gefunden.");
            // If any of these three is blank, the registry step is skipped but the adapter restart
            // still runs.
            if (!string.IsNullOrWhiteSpace(guid) &&
                !string.IsNullOrWhiteSpace(ipAddress) &&
                !string.IsNullOrWhiteSpace(subnetMask)) 
            {
              System.Console.WriteLine("Alle Parameter gefunden.");
              // Registry.SetValue creates the interface key if it is missing and stores a
              // multi-string value, the type TCP/IP reads these two from. This needs write access to
              // HKEY_LOCAL_MACHINE, otherwise the outer catch reports the exception.
              Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Services\Tcpip\Parameters\Interfaces\" + guid, "IPAddress", new string[] { ipAddress }, RegistryValueKind.MultiString);
              Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Services\Tcpip\Parameters\Interfaces\" + guid, "SubnetMask", new string[] { subnetMask }, RegistryValueKind.MultiString);
              System.Console.WriteLine("Parameter -> Registry erfolgreich:");
              System.Console.WriteLine(" HKEY_LOCAL_MACHINE\\SYSTEM\\ControlSet001\\Services\\Tcpip\\Parameters\\Interfaces\\" + guid + "  IPAddress=" + ipAddress);
              System.Console.WriteLine(" HKEY_LOCAL_MACHINE\\SYSTEM\\ControlSet001\\Services\\Tcpip\\Parameters\\Interfaces\\" + guid + "  SubnetMask=" + subnetMask);
            }
            System.Console.WriteLine("Restart-NetAdapter: " + restartNetAdapterName);
            string output = string.Empty;
            // Straight and typographic single quotes are doubled, so the name O'Net becomes
            // 'O''Net' and stays one literal string inside the single-quoted argument.
            string command = "Restart-NetAdapter -Name '" + Regex.Replace(restartNetAdapterName, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
            // -EncodedCommand takes Base64 of UTF-16LE text, which Encoding.Unicode produces, so
            // the command avoids command-line quoting.
            if (Execute("PowerShell.exe", true, "-EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(command)), out output))
            {
              System.Console.WriteLine("  -> erfolgreich.");
            }
            else
            {
              System.Console.WriteLine("  -> Fehler: " + output);
            }
            System.Console.WriteLine("Restart-NetAdapter: " + restartNetAdapterName);
          }
          else
          {
            System.Console.WriteLine("In der Datei \"{0}\" wurden nicht alle benötigten Parameter gefunden.", iniPath);
            System.Console.ReadKey();
          }
        }
        else
        {
          System.Console.WriteLine("Datei \"{0}\" nicht gefunden.", iniPath);
          System.Console.ReadKey();
        }
      }
      catch (Exception ex)
      {
        System.Console.WriteLine("Exception: \"{0}\"", ex.Message);
        if (ex.InnerException != null)
        {
          System.Console.WriteLine("InnerException: \"{0}\"", ex.InnerException.Message);
        }
        System.Console.ReadKey();
      }
    }

    /// <summary>
    /// Returns true only when the process exits with code 0. In every case that reaches the
    /// process, aOutput holds its standard output.
    /// </summary>
    static bool Execute(string aExeName, bool aAsAdmin, string aArguments, out string aOutput)
    {
      aOutput = null;
      ProcessStartInfo psi = new ProcessStartInfo(aExeName, aArguments);
      psi.UseShellExecute = false;
      psi.RedirectStandardOutput = true;
      if (aAsAdmin) 
      {
        psi.Verb = "runas";
      }
      psi.CreateNoWindow = true;

      try
      {
        using (Process process = Process.Start(psi))
        {
          process.WaitForExit();
          // Standard output is read only after the process has exited, so aOutput holds the
          // complete text.
          aOutput = process.StandardOutput.ReadToEnd();
          return (process.ExitCode == 0);
        }
      }
      catch (Exception ex)
      {
        // If the process cannot be started, this returns false and aOutput holds the reason.
        aOutput = ex.Message;
        return false;
      }
    }
  }
}
