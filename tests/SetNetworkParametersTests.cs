/*
 * Each test writes an ini and checks two things: the console text the program prints and the
 * multi-string values it leaves under the interface's TCP/IP registry key. A fresh braced GUID per
 * test makes sure the key cannot exist beforehand.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
  // Runs the built SetNetworkParameters.exe under Mono as a user does: a copy in a temp folder with its own ini.
  public class SetNetworkParametersTests
  {
    /// <summary>
    /// The braced interface GUID is appended to this path to form the key that holds IPAddress and
    /// SubnetMask.
    /// </summary>
    const string InterfacesKey = @"HKEY_LOCAL_MACHINE\SYSTEM\ControlSet001\Services\Tcpip\Parameters\Interfaces\";

    static string Run(string aIni)
    {
      // Four levels up from the test output folder is the repository root, where the built program
      // and the stubs folder are looked up.
      string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
      string dir = Path.Combine(Path.GetTempPath(), "snp-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      File.Copy(Path.Combine(root, "003_SetNetworkParameters", "bin", "Debug", "net48", "SetNetworkParameters.exe"), Path.Combine(dir, "SetNetworkParameters.exe"));
      File.WriteAllText(Path.Combine(dir, "SetNetworkParameters.ini"), aIni);
      var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "SetNetworkParameters.exe") + "\"");
      psi.UseShellExecute = false;
      psi.RedirectStandardOutput = true;
      psi.RedirectStandardInput = true;
      // The stubs folder goes first on PATH, so a program of a given name there is found before
      // one elsewhere on PATH.
      psi.EnvironmentVariables["PATH"] = Path.Combine(root, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
      using (var p = Process.Start(psi))
      {
        // One empty input line is written before reading.
        p.StandardInput.WriteLine();
        // Output is read to the end before waiting, so a full output pipe cannot block the child
        // while the test waits for it to exit.
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(30000));
        Directory.Delete(dir, true);
        return output;
      }
    }

    [Fact]
    public void FullIniWritesRegistryAndRestartsAdapter()
    {
      string guid = "{" + Guid.NewGuid() + "}";
      string output = Run("Guid=" + guid + "\nIPAddress=10.222.0.9\nSubnetMask=255.255.255.248\nRestartNetAdapterName=Bob's WLAN\n");

      // TCP/IP reads both as multi-string values.
      Assert.Equal(new[] { "10.222.0.9" }, (string[])Registry.GetValue(InterfacesKey + guid, "IPAddress", null));
      Assert.Equal(new[] { "255.255.255.248" }, (string[])Registry.GetValue(InterfacesKey + guid, "SubnetMask", null));
      Assert.Contains("Restart-NetAdapter: Bob's WLAN", output);
      Assert.Contains("-> erfolgreich", output);
    }

    [Fact]
    public void IniWithoutAdapterNameWritesNothing()
    {
      string guid = "{" + Guid.NewGuid() + "}";
      // Without RestartNetAdapterName the program reports missing parameters and leaves the
      // registry untouched.
      string output = Run("Guid=" + guid + "\nIPAddress=10.222.0.9\nSubnetMask=255.255.255.248\n");

      Assert.Contains("nicht alle benötigten Parameter gefunden", output);
      Assert.Null(Registry.GetValue(InterfacesKey + guid, "IPAddress", null));
    }
  }
}
