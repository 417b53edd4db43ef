/*
 * Ties a wireless device object to the measurement store. The constructor sizes the CMessung
 * buffer from the maximum duration and recording rate, creates the Upat5WLAN object, hooks its
 * events and requests online mode. Incoming frames are written into the buffer by timestamp only
 * while RecMode is Aufnahme. Stop ends the recording, requests lost frames and recomputes
 * averages. frequency_set recomputes both rates, the duration and the buffer, and drops the
 * recording. Notifications arrive as global atom strings inside a registered window message and
 * are parsed and forwarded to the device object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;

namespace Upat5
{
    public class Main
    {
        const int umt_NotifySymelia = 1;

        private const UInt16 MaxMVal = 1023; // 10 bit
        private const Single MaxDruck = (Single)64.0; // N/cm²

        public Common.WindowWk Owner;
        public Upat5WLAN Upat5;
        public TMode RecMode = TMode.None;
        public CMessung Messung = new CMessung();

        /// <summary>
        /// The online display rate, passed to the device object; frequency_set keeps the recording
        /// rate below a whole multiple of it.
        /// </summary>
        private Int32 Upat5OnlineMaxMessJeSec = 40;
        private Int32 Upat5MessMaxMessJeSec = 100;

        private Int32 MaxMessDauerInSec = 800;
        /// <summary>
        /// Highest index a recording may write; a frame beyond it ends the recording in
        /// Upat5_DSNewData.
        /// </summary>
        public Int32 MWFFArrMaxMessIdx;
        /// <summary>
        /// Last index written by Upat5_DSNewData; a negative value makes the next frame the timing
        /// anchor at index 0.
        /// </summary>
        public Int32 MWFFArrRecordIdx;

        /// <summary>
        /// Milliseconds per recorded frame, e.g. 1000 / 100 = 10.
        /// </summary>
        public Single TimeDiffJeMessMs;

        public DisableEnableMenuItemDelegate DisableEnableMenuItem;

        public Boolean Supervisor = true;
        public UInt32 um_WirelessHostedNetworkUWP;
        enum Notify
        {
            Info,
            // untereinander tauschbar
            Error,
            ProgrammGestartet,
            ProgrammBeendet,
            Connected,
            Disconnected
        }
        public Main(Common.WindowWk aOwner, String aExceptionReceivingAddress, String aDefaultIniFile, TWlanMode aWlanMode, Int32 aMaxMessDauerInSec)
        {
            UP.Init(true, false, false, aExceptionReceivingAddress, aDefaultIniFile);
            Owner = aOwner;
            MaxMessDauerInSec = aMaxMessDauerInSec;
            // E.g. 800 s at 100 per second gives a maximum index of 80000, so the buffer holds
            // 80001 frames.
            MWFFArrMaxMessIdx = MaxMessDauerInSec * Upat5MessMaxMessJeSec;
            Messung.ReDimMWFF(MWFFArrMaxMessIdx, false);
            TimeDiffJeMessMs = 1000f / Upat5MessMaxMessJeSec;
            um_WirelessHostedNetworkUWP = WinAPI.RegisterWindowMessage("um_WirelessHostedNetworkUWP");
            Upat5 = new Upat5WLAN(Owner, "UPAT5 program", aWlanMode, LogMode.DbgView | LogMode.StdLogFile, 2, 240, Upat5OnlineMaxMessJeSec, true);
            // Handlers are attached before online mode is requested on the last line of the
            // constructor.
            Upat5.DSNewData += Upat5_DSNewData;
            Upat5.UnderVoltageLockoutInMinutes += upat5_UnderVoltageLockoutInMinutes;
            Upat5.OffCountDownInMinutes += upat5_OffCountDownInMinutes;
            Upat5.UpatRegistration += upat5_UpatRegistration;
            Measurement(TMeasurementMode.Online);
        }

        public static void BenutzerHinweis(String aNote)
        {
            UP.BenutzerHinweis(aNote);
        }

        public static void BenutzerHinweis(String aFormat, params Object[] aArg)
        {
            BenutzerHinweis(String.Format(aFormat, aArg));
        }

        public Double pressure_coeff_()
        {
            return (Double)MaxMVal / MaxDruck;
        }

        public Int32 frequency_()
        {
            return Upat5MessMaxMessJeSec;
        }

        public void frequency_set(Int32 frequency)
        {
            // Clamps the requested rate to 40..400 before deriving anything.
            if (frequency > 400)
            {
                frequency = 400;
            }
            else if (frequency < 40)
            {
                frequency = 40;
            }
            // Rates up to 100 are used directly; above that the online rate is 50 and the
            // recording rate is rounded down to a multiple of 50, e.g. 130 gives 50 * (130 / 50) =
            // 100, and 200 gives 200.
            Upat5OnlineMaxMessJeSec = frequency <= 100 ? frequency : 50;
            Upat5MessMaxMessJeSec = Upat5OnlineMaxMessJeSec * (frequency / Upat5OnlineMaxMessJeSec);
            // The device object derives the online/recording ratio from the online rate.
            Upat5.Upat5OnlineMaxMessJeSec = Upat5OnlineMaxMessJeSec;
            // Keeps the maximum index near 160000 at any rate, e.g. 200/s gives 800 s * 200 =
            // 160000, and 70/s gives 2285 s * 70 = 159950.
            MaxMessDauerInSec = 160000 / Upat5MessMaxMessJeSec;
            MWFFArrMaxMessIdx = MaxMessDauerInSec * Upat5MessMaxMessJeSec;
            // Any previous recording is dropped, because aPreserve is false, and with it its length.
            Messung.ReDimMWFF(MWFFArrMaxMessIdx, false);
            Messung.MWFFArrLastIdx = CMessung.IdxNoVal;
            TimeDiffJeMessMs = 1000f / Upat5MessMaxMessJeSec;
        }

        public void Stop()
        {
            // RecMode is set first, so frames arriving later are no longer stored by
            // Upat5_DSNewData.
            RecMode = TMode.Stop;
            Measurement(TMeasurementMode.Online);
            // The lost-frame search starts at index 1, so it needs at least indices 0 and 1;
            // shorter recordings are discarded.
            if (Messung.MWFFArrLastIdx >= 1)
            {
                // Measurement is switched off before lost frames are requested and the averages
                // recomputed.
                Measurement(TMeasurementMode.Off);
                Messung.FindLostFrames(Upat5);
                Messung.DuSchni();
            }
            else
            {
                Messung.MWFFArrLastIdx = CMessung.IdxNoVal;
            }
            BenutzerHinweis("...Stop");
            if (DisableEnableMenuItem != null)
            {
                DisableEnableMenuItem();
            }
        }

        public void WndProc(IntPtr aHwnd, Int32 aMsg, IntPtr aWParam, IntPtr aLParam, ref Boolean aHandled)
        {
            if (aMsg == um_WirelessHostedNetworkUWP)
            {
                if (((Int32)aWParam) == umt_NotifySymelia)
                {
                    // lParam carries a global atom; its text is read and the atom is deleted right
                    // away, so each notification is read once.
                    String atom = WinAPI.GlobalGetAtomName((UInt16)((Int64)aLParam));
                    WinAPI.GlobalDeleteAtom((UInt16)((Int64)aLParam));
                    if (!String.IsNullOrEmpty(atom))
                    {
                        Boolean goho = true;
                        if (Upat5 != null)
                        {
                            // The text is split on " - " with the notify kind first; e.g. a
                            // Connected text with two more parts is forwarded with those two
                            // parts.
                            String[] sa = atom.Split(new String[] { " - " }, StringSplitOptions.None);
                            if (sa[0] == Notify.ProgrammGestartet.ToString()) { goho = false; }
                            if (sa[0] == Notify.Info.ToString())
                            {
                                goho = false;
                            }
                            if (sa[0] == Notify.ProgrammBeendet.ToString()) { goho = false; }
                            if (sa[0] == Notify.Connected.ToString())
                            {
                                if (sa.Length >= 3)
                                {
                                    Upat5.WirelessHostedNetworkUWPConnected(sa[1], sa[2]);
                                    goho = false;
                                }
                            }
                            if (sa[0] == Notify.Disconnected.ToString())
                            {
                                if (sa.Length >= 2)
                                {
                                    Upat5.WirelessHostedNetworkUWPDisconnected(sa[1]);
                                    goho = false;
                                }
                            }
                        }
                        // Unknown kinds, and Connected or Disconnected with too few parts, keep
                        // goho true and are shown; with Supervisor set, every notification is
                        // shown.
                        if (goho || Supervisor)
                        {
                            BenutzerHinweis("WirelessHostedNetworkUWP: {0}", atom);
                        }
                    }
                }
            }
        }

        public void Closed()
        {
            // Measurement is switched off before the device object is disposed.
            Measurement(TMeasurementMode.Off);
            if (Upat5 != null) { Upat5.Dispose(); }
        }

        public Boolean Measurement(TMeasurementMode aMode)
        {
            if (Upat5 != null)
            {
                // 10000 / rate gives tenths of a ms per cycle, and 1000 ticks are 0.1 ms; at 100/s
                // that is 100 * 1000 = 100000 ticks = 10 ms, while at 70/s 142.86 rounds to 143.
                Int64 cycleTenthsOfMs = Convert.ToInt64(10000d / Upat5MessMaxMessJeSec);
                return Upat5.SendMeasurement(aMode, TimeSpan.FromTicks(cycleTenthsOfMs * 1000)); // in ms !
            }
            else
            {
                return false;
            }
        }

        public Common.WlanInterface GetSymeliaXXXInterface(Upat5WLAN.ENetClass aNetClass, Int32 aSubnetNumber)
        {
            Upat5WLAN.CSubnet8 netSubnet8 = Upat5WLAN.FillSubnet8(aNetClass, aSubnetNumber);
            Nullable<Boolean> userCapable = false; // optimization, because I need a "ref"-variable
            return UP.WlanGetInterfaceWithIPAddressesAndSubnetMasks(Upat5.WlanClient, netSubnet8.IpPC, netSubnet8.SubnetMask, ref userCapable);
        }

        Boolean Upat5_DSNewData_IsIn = false;
        private void Upat5_DSNewData(CMWFF[] aDSData, Boolean aRecording)
        {
            // Guards against re-entry: a call that arrives while another is running is dropped,
            // not queued.
            if (Upat5_DSNewData_IsIn) { return; }
            Upat5_DSNewData_IsIn = true;
            try
            {
                // Outside recording, IIcLRZ entries for sides not reported as living are zeroed.
                if (RecMode == TMode.None && aRecording == false)
                {
                    Messung.ClearNotLivingUpats(Upat5.LivingUpats);
                }
                if (RecMode != TMode.Aufnahme)
                {
                    aDSData = null;
                    return;
                }
                if (RecMode == TMode.Aufnahme && aRecording)
                {
                    for (Int32 i = 0; i < aDSData.Length; i++)
                    {
                        Int32 idx = -1;
                        // The first frame anchors index 0. Later frames are placed by their
                        // timestamp offset from it divided by the cycle ticks, e.g. 25 ms after
                        // the anchor at 10 ms per cycle gives 2 after truncation. Frames with the
                        // same result overwrite each other, and skipped indices keep their earlier
                        // content.
                        if (MWFFArrRecordIdx < 0)
                        {
                            idx = 0;
                        }
                        else
                        {
                            idx = (Int32)((aDSData[i].TimeStamp.Subtract(Messung.MWFFArr[0].TimeStamp).Ticks) / Upat5.MessZyklusZeit_Ticks);
                        }
                        if (idx <= MWFFArrMaxMessIdx)
                        {
                            Messung.MWFFArr[idx] = aDSData[i];
                            Messung.DuSchni(idx);
                            Messung.MWFFArrLastIdx = idx;
                            MWFFArrRecordIdx = idx;
                        }
                        else
                        {
                            // On overflow the last index is clamped to the maximum and Stop runs
                            // the lost-frame search; the rest of the batch is dropped.
                            Messung.MWFFArrLastIdx = MWFFArrMaxMessIdx;
                            Stop();
                            break;
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                UP.ExceptionHandler(exc);
            }
            finally
            {
                // Clears the guard whether the body returned early, threw or finished.
                Upat5_DSNewData_IsIn = false;
            }
            return;
        }

        private void upat5_UnderVoltageLockoutInMinutes(SensorSet aSensorSet, UInt16 aMinutes)
        {
            UP.DbgView("UnderVoltageLockoutInMinutes: {0}, {1} Minuten", aSensorSet, aMinutes);
            wndHinweis.StdHinweis(ResU5.x_Batterie_des_UPAT5_x_geht_zur_Neige_Noch_ca_x_Minuten_, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), aSensorSet, aMinutes);
        }

        private void upat5_OffCountDownInMinutes(SensorSet aSensorSet, UInt16 aMinutes)
        {
            // Fewer than 10 reported minutes sends 30 for that sensor set; e.g. 9 triggers it and
            // 10 does not.
            if (aMinutes < 10)
            {
                Upat5.SendSetOffCountDownAsynchron(aSensorSet, 30);
            }
        }

        /// <summary>
        /// The sensor side is taken from the device only when not recording, so an ongoing
        /// recording keeps its layout and goes on.
        /// </summary>
        private void upat5_UpatRegistration(SensorSet aSensorSet)
        {
            try
            {
                if (RecMode != TMode.Aufnahme)
                {
                    Messung.IIcLRZ[(Int32)aSensorSet] = (UInt16)Upat5.ConfigInfo[(Int32)aSensorSet].Fixed.SensorType;
                }
                Messung.EEPROMData[(Int32)aSensorSet] = Upat5.ReadUmriss(aSensorSet);
                // DuSchni averages only the sensors this layout has.
                Boolean[] senExist = Messung.EEPROMData[(Int32)aSensorSet].SenExist ?? new Boolean[0];
                for (Int32 i = 0; i < P.SensorAnz; i++)
                {
                    // Entries past the end of SenExist, or all of them when it is null, become
                    // false; e.g. 200 flags leave sensors 200..239 false.
                    Messung.SensorExist[(Int32)aSensorSet][i] = i < senExist.Length && senExist[i];
                }
                // SensorMaxPressure is scaled by 0.01, so 6400 gives 64. A value of 0 skips the
                // check, and any other value not near MaxDruck or 62.5 produces a message.
                Single maxDruck = .01f * Upat5.ConfigInfo[(Int32)aSensorSet].Fixed.SensorMaxPressure;
                if (maxDruck != 0 && !UP.IsNearAbsolut(maxDruck, MaxDruck, .001) && !UP.IsNearAbsolut(maxDruck, 62.5, .001))
                {
                    UP.BenutzerHinweis(String.Format("Fehler UPAT5-{0}: MaxDruck={1}N/cm²; das Programm ist aber für {2}N/cm² ausgelegt.", aSensorSet, maxDruck, MaxDruck));
                }
                Messung.SohlenGroessen[(Int32)aSensorSet] = (Upat5.ConfigInfo[(Int32)aSensorSet] == null ? 0 : Upat5.ConfigInfo[(Int32)aSensorSet].Fixed.SensorSize);
                // Outside recording, registration also sets RecMode to Stop and requests online
                // mode.
                if (RecMode != TMode.Aufnahme)
                {
                    RecMode = TMode.Stop;
                    Measurement(TMeasurementMode.Online);
                }
                if (DisableEnableMenuItem != null)
                {
                    DisableEnableMenuItem();
                }
            }
            catch (System.Exception exc)
            {
                UP.ExceptionHandler(exc);
            }
        }

        private Single MValSToDruck( Single aMW )
        {
            // Converts a raw count to N/cm² as 64 / 1023 * count, so 1023 gives 64.
            return MaxDruck / MaxMVal * aMW;
        }
    }
}
