/*
 * Hosts a Upat5.Main controller in a WPF window that hides itself once loaded, and offers menus
 * for the WLAN device and for measuring. The constructor picks the WLAN mode from the command
 * line, creates Main, hands it DisableEnableMenuItem as a callback, and only then gives the window
 * to a new Connection. Every window message passes through Main.WndProc before the base handler.
 * On close, the connection is stopped before Main.Closed runs. Info, Start and the two enable
 * methods are internal rather than private, so code outside this window can call them.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Windows;

namespace galbeZo
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : WindowMainWk
    {
        public Upat5.Main Main;
        private Connection connection;

        public MainWindow()
        {
            InitializeComponent();

            // Argument 0 is the program path, so the length check guards the index. The comparison
            // is exact: "app.exe adhoc" gives Adhoc, while "app.exe Adhoc" or no argument gives
            // InfraViaHostedNetwork.
            Upat5.TWlanMode WlanMode = (
              (Environment.GetCommandLineArgs().Length >= 2) &&
              (Environment.GetCommandLineArgs()[1] == "adhoc") ?
              Upat5.TWlanMode.Adhoc : Upat5.TWlanMode.InfraViaHostedNetwork
            );

            // The ini path is relative, so it resolves against the process's current working
            // directory.
            Main = new Upat5.Main(this, "exceptions@vendor.example", @"..\data\symelia.ini", WlanMode, 800);
            // Main gets the menu-refresh method as a delegate, so it can update Info/Start/Stop
            // itself without holding a reference to this window type.
            Main.DisableEnableMenuItem = DisableEnableMenuItem;

            connection = new Connection(this);
        }

        private void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle and the allowed list are set only when Upat5 exists. Later handlers
            // dereference Main.Upat5 without this check.
            if (Main.Upat5 != null)
            {
                Main.Upat5.SendWirelessHostedNetworkUWPsymeliaHandle(this.Handle);
                Main.Upat5.AllowedIICs = new int[] { -1 };
            }
            Hide();
        }

        private void WindowMain_Closed(object sender, EventArgs e)
        {
            connection.Stop();
            Main.Closed();
        }

        protected override IntPtr WndProc(IntPtr aHwnd, int aMsg, IntPtr aWParam, IntPtr aLParam, ref bool aHandled)
        {
            // Main sees each message first and may set aHandled, but the base handler is still
            // called afterwards, with the same flag passed by ref.
            Main.WndProc(aHwnd, aMsg, aWParam, aLParam, ref aHandled);

            return base.WndProc(aHwnd, aMsg, aWParam, aLParam, ref aHandled);
        }

        #region -------------------------------------------------------------------- WLAN Menu
        /// <summary>
        /// Unlike Start, this does not refresh the menu; any refresh goes through the callback held
        /// by Main.
        /// </summary>
        private void Stop()
        {
            Main.Stop();
        }

        private void MNU_WLAN_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            DisableEnableWlanMenuItem();
        }

        /// <summary>
        /// Offers Disable or Enable WLAN device; Connection asks the same before it disables or
        /// enables.
        /// </summary>
        internal void DisableEnableWlanMenuItem()
        {
            // With no net class, both items are disabled; otherwise exactly one is enabled,
            // depending on whether the interface lookup returns an object.
            if (Main.Upat5.NetClass == Upat5.Upat5WLAN.ENetClass.None)
            {
                MNU_DisableWlanDevice.IsEnabled = false;
                MNU_EnableWlanDevice.IsEnabled = false;
            }
            else
            {
                bool lInterfaceFound = Main.GetSymeliaXXXInterface(Main.Upat5.NetClass, Main.Upat5.SubnetNumber) != null;
                MNU_DisableWlanDevice.IsEnabled = lInterfaceFound;
                MNU_EnableWlanDevice.IsEnabled = !lInterfaceFound;
            }
        }

        private void MNU_SearchUpat5_Click(object sender, RoutedEventArgs e)
        {
            Main.Upat5.SearchUpat5(true);
        }

        private void MNU_DisableWlanDevice_Click(object sender, RoutedEventArgs e)
        {
            Main.Upat5.DisableWlanDevice();
        }

        private void MNU_EnableWlanDevice_Click(object sender, RoutedEventArgs e)
        {
            Main.Upat5.EnableWlanDevice();
        }
        #endregion

        #region -------------------------------------------------------------------- Messen Menu
        private void MNU_Info_Click(object sender, RoutedEventArgs e)
        {
            Info(sender);
        }

        /// <summary>
        /// Shows the Info menu's notes and returns them, so Connection can send them back.
        /// </summary>
        internal List<string> Info(object sender)
        {
            List<string> lHinweise = new List<string>();
            // The local function formats a note, collects it for the return value, and shows it to
            // the user, so callers get exactly what was displayed.
            void Hinweis(string aFormat, params object[] aArg)
            {
                string lHinweis = string.Format(aFormat, aArg);
                lHinweise.Add(lHinweis);
                Upat5.Main.BenutzerHinweis(lHinweis);
            }

            // The geometry part runs only when the sender is the Info menu item itself; any other
            // sender gets only the recording part.
            if (sender == MNU_Info)
            {
                bool lGefunden = false;
                // i takes the values 0 and 1 for the two sensor sets, and each is cast to
                // Upat5.SensorSet in the note.
                for (int i = 0; i <= 1; i++)
                {
                    if (Upat5.P.IsIIcCorrect(i, Main.Messung.IIcLRZ[i]))
                    {
                        Upat5.CUmriss Umriss = Main.Messung.EEPROMData[i];
                        int lZahlZeilen = Umriss.Zeilen.Length;
                        int lZahlSpalten = Umriss.Spalten.Length;
                        // Spacing is the first-to-last span divided by the number of gaps, then
                        // scaled. Example: columns 0 to 9000 in 10 entries give 9000/9=1000,
                        // /1000=1, *Size1000X 8 = 8.0mm.
                        float lSpaltenabstand = (Umriss.Spalten[lZahlSpalten - 1] - Umriss.Spalten[0]) / (lZahlSpalten - 1) / 1000f * Umriss.Size1000X;
                        float lZeilenabstand = (Umriss.Zeilen[lZahlZeilen - 1] - Umriss.Zeilen[0]) / (lZahlZeilen - 1) / 1000f * Umriss.Size1000Y;
                        // The min/max values start at the opposite extremes, so the first edge
                        // point replaces both bounds.
                        float xmin = float.MaxValue;
                        float xmax = float.MinValue;
                        float ymin = float.MaxValue;
                        float ymax = float.MinValue;
                        for (int j = 0; j < Umriss.RandPunkte.Length; j++)
                        {
                            float x = Umriss.RandPunkte[j].X;
                            float y = Umriss.RandPunkte[j].Y;
                            xmin = Math.Min(xmin, x);
                            xmax = Math.Max(xmax, x);
                            ymin = Math.Min(ymin, y);
                            ymax = Math.Max(ymax, y);
                        }

                        // Width and length are the bounding-box extents of the edge points, scaled
                        // like the spacing: xmin 100, xmax 900, Size1000X 250 gives 800/1000*250 =
                        // 200.0mm.
                        float lMessbereichBreite = (xmax - xmin) / 1000 * Umriss.Size1000X;
                        float lMessbereichLaenge = (ymax - ymin) / 1000 * Umriss.Size1000Y;

                        Hinweis("{0}: Columns={1}; Lines={2}; Column-Dist={3}mm;  Line-Dist={4}mm; Width={5}mm; Length={6}mm; Size={7}",
                          (Upat5.SensorSet)i, lZahlSpalten, lZahlZeilen,
                          lSpaltenabstand.ToString("F1"), lZeilenabstand.ToString("F1"),
                          lMessbereichBreite.ToString("F1"), lMessbereichLaenge.ToString("F1"), Main.Messung.SohlenGroessen[i]);
                        lGefunden = true;
                    }
                }
                // This is reported only if neither side passed IsIIcCorrect.
                if (!lGefunden) Hinweis("Not found.");
            }
            if (Main.Messung.DruMessExist)
            {
                // Duration counts MWFFArrLastIdx intervals. For example, last index 400 at 5 ms
                // per sample gives 2.000sec.
                Hinweis("Reading: {0}sec  F:Error x:Reserved ?:NoSyncUpat; SyncUpat: 0:NoSyncLevel 1..6:SyncLevel(1:ShortDelay...6:LongDelay)", (Main.Messung.MWFFArrLastIdx * Main.TimeDiffJeMessMs / 1000.0f).ToString("F3"));
                bool lSynchronisationInDruck = false;
                // The capacity is one character per sample, indices 0 to MWFFArrLastIdx.
                System.Text.StringBuilder lS = new System.Text.StringBuilder(Main.Messung.MWFFArrLastIdx + 1);
                for (int i = 0; i <= 1; i++)
                {
                    if (Upat5.P.IsIIcCorrect(i, Main.Messung.IIcLRZ[i]))
                    {
                        lS.Clear();
                        for (int j = 0; j <= Main.Messung.MWFFArrLastIdx; j++)
                        {
                            // The tests run in order, so the first matching range wins for these
                            // nested ranges. For example, 995 misses 996..1001 and gives '2', 1005
                            // gives '4', and values from 11 to 899 or from 1011 to 1022 give '6'.
                            ushort MWF228 = Main.Messung.MWFFArr[j].MWF[i].MW[Upat5.Upat5WLAN.SyncIdx];
                            if (MWF228 == 1023) lS.Append('F');
                            else if (MWF228 == 0) lS.Append('?');
                            else
                            {
                                lSynchronisationInDruck = true;
                                if (MWF228 == 1) lS.Append('0');
                                else if ((MWF228 >= 2) && (MWF228 <= 10)) lS.Append('x');
                                else if ((MWF228 >= 996) && (MWF228 <= 1001)) lS.Append('1');
                                else if ((MWF228 >= 990) && (MWF228 <= 1002)) lS.Append('2');
                                else if ((MWF228 >= 980) && (MWF228 <= 1004)) lS.Append('3');
                                else if ((MWF228 >= 960) && (MWF228 <= 1007)) lS.Append('4');
                                else if ((MWF228 >= 900) && (MWF228 <= 1010)) lS.Append('5');
                                else lS.Append('6');
                            }
                        }
                        // The loop stops at the first side whose string holds any sync sample, so
                        // the printed string belongs to that side. Otherwise the buffer is cleared
                        // and side 1 is tried.
                        if (lSynchronisationInDruck) break;
                    }
                }
                if (lSynchronisationInDruck) Hinweis("Sync: {0}", lS.ToString());
                else Hinweis("No Sync-UPAT");
            }
            return lHinweise;
        }

        private void MNU_Start_Click(object sender, RoutedEventArgs e)
        {
            Start();
        }

        /// <summary>
        /// The Start menu's sequence, also run by Connection; false when no side can record.
        /// </summary>
        internal bool Start()
        {
            // Recording starts if at least one side passes IsIIcCorrect.
            if ((Upat5.P.IsIIcCorrect(0, Main.Messung.IIcLRZ[0])) || (Upat5.P.IsIIcCorrect(1, Main.Messung.IIcLRZ[1])))
            {
                // The order is: reset the device, resize the buffer to MWFFArrMaxMessIdx, clear
                // the record index, and set RecMode before Measurement starts. MWFFArrLastIdx is
                // marked empty only after Measurement has been called.
                Main.Upat5.Reset(false);
                Main.Messung.ReDimMWFF(Main.MWFFArrMaxMessIdx, false);
                Main.MWFFArrRecordIdx = -1;

                Main.RecMode = Upat5.TMode.Aufnahme;
                Main.Measurement(Upat5.TMeasurementMode.OnlineAndRecording);
                Main.Messung.MWFFArrLastIdx = Upat5.CMessung.IdxNoVal;
                Upat5.Main.BenutzerHinweis("Start...");

                // Refreshing the menu now shows the Aufnahme state: Start is disabled and Stop is
                // enabled.
                DisableEnableMenuItem();
                return true;
            }
            else
            {
                Upat5.Main.BenutzerHinweis("Not found.");
                return false;
            }
        }

        private void MNU_Stop_Click(object sender, RoutedEventArgs e)
        {
            Stop();
        }
        #endregion

        #region -------------------------------------------------------------------- MainForm - Handling
        /// <summary>
        /// Keeps Info, Start and Stop consistent with RecMode; the three cases cover every TMode.
        /// </summary>
        internal void DisableEnableMenuItem()
        {
            // TMode.Stop allows a new Start, and Aufnahme allows only Stop. None disables all
            // three items. Any other value leaves the items as they are.
            switch (Main.RecMode)
            {
                case Upat5.TMode.Stop:
                    MNU_Info.IsEnabled = true;
                    MNU_Start.IsEnabled = true;
                    MNU_Stop.IsEnabled = false;
                    break;
                case Upat5.TMode.Aufnahme:
                    MNU_Info.IsEnabled = true;
                    MNU_Start.IsEnabled = false;
                    MNU_Stop.IsEnabled = true;
                    break;
                case Upat5.TMode.None:
                    MNU_Info.IsEnabled = false;
                    MNU_Start.IsEnabled = false;
                    MNU_Stop.IsEnabled = false;
                    break;
            }
        }
        #endregion
    }
}
