/*
 * Shows a notice window that collects text lines in a text box and is hidden rather than closed
 * when the user closes it. AddRow and RemoveRow do their work on the UI thread, directly when
 * already on it and through the application dispatcher otherwise; during shutdown, calls from
 * other threads are dropped. Adding a line shows the window, makes the main window its owner once
 * that has loaded, and scrolls to the end unless the user switched that off by double-clicking,
 * which a trailing " ***" in the title marks and the window settings keep. A static shared
 * instance with null-checked wrappers serves the common case, and VisibleWithWnd moves the window
 * beside a modal window, with CancelVisibleWithWnd restoring its bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Common;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Common
{
    /// <summary>
    /// Interaction logic for wndHinweis.xaml
    /// </summary>
    public partial class wndHinweis : WindowWk
    {
        /// <summary>
        /// SetWindowPos flag that keeps the current Z order, so moving and resizing leave the
        /// stacking unchanged.
        /// </summary>
        private const uint SWP_NOZORDER = 0x0004;

        /// <summary>
        /// Backing field for ScrollToEnd; the title suffix mirrors its state.
        /// </summary>
        private bool scrollToEnd;
        /// <summary>
        /// Bounds saved by VisibleWithWnd for CancelVisibleWithWnd; an empty rectangle means there
        /// is nothing to restore.
        /// </summary>
        private WinAPI.RECT OldWndRect;

        /// <summary>
        /// Reports a construction failure and returns null instead of throwing; the static shared
        /// instance depends on this, and every static wrapper checks for null.
        /// </summary>
        public static wndHinweis Create(string aWindowWkSettingsKey, string aTitle)
        {
            try
            {
                return new wndHinweis(aWindowWkSettingsKey, aTitle);
            }
            catch (Exception exp)            
            {
                UP.ExceptionHandler(exp);
                return null;            
            }
        }

        /// <summary>
        /// When true, a close by the user also empties the text box, so the next notice starts on
        /// an empty window.
        /// </summary>
        private bool clearIfClose = true;
        /// <summary>
        /// The settings key is prefixed with "wndHinweis_", so each key keeps its own settings; an
        /// empty title leaves the current title in place.
        /// </summary>
        public wndHinweis(string aWindowWkSettingsKey, string aTitle)
            : base("wndHinweis_" + aWindowWkSettingsKey)
        {
            try
            {
                InitializeComponent();
                if (aTitle != "")
                {
                    Title = aTitle;
                }
                // v starts true and is passed by ref, so true is the value used unless ReadSetting
                // replaces it.
                bool v = true;
                ReadSetting("ScrollToEnd", ref v);
                // Assigned through the property so that the title suffix matches the restored
                // setting.
                ScrollToEnd = v;
            }
            catch (Exception exp)
            {
                UP.ExceptionHandler(exp);
                this.Close();
                throw exp;
            }
        }

        /// <summary>
        /// Saves the scroll mode; a Closed event only follows a close that is not cancelled, and
        /// wndHinweis_Closing cancels user closes.
        /// </summary>
        private void wndHinweis_Closed(object sender, EventArgs e)
        {
            WriteSetting("ScrollToEnd", ScrollToEnd.ToString());
        }

        public bool ClearIfClose
        {
            get { return clearIfClose; }
            set { clearIfClose = value; }
        }

        public bool ScrollToEnd
        {
            get { return scrollToEnd; }
            // Switching off appends " ***" and switching on removes it; the EndsWith checks stop
            // the suffix from being added twice. For example "Notes" becomes "Notes ***" and then
            // "Notes" again.
            set
            {
                scrollToEnd = value;
                if (value)
                {
                    if (Title.EndsWith(" ***"))
                        Title = Title.Remove(Title.Length - " ***".Length, " ***".Length);
                }
                else
                {
                    if (!Title.EndsWith(" ***"))
                        Title += " ***";
                }
            }
        }

        

        private void wndHinweis_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close by the user, as IsUserClosing reports it, becomes a hide that keeps the
            // window instance; any other close goes ahead and ends the window.
            if (IsUserClosing)
            {
                this.Hide();
                if (ClearIfClose)
                {
                    this.tbxNote.Clear();
                }
                e.Cancel = true;
            }
        }

        /// <summary>
        /// A double-click toggles auto-scroll; switching it on jumps to the end at once instead of
        /// waiting for the next line.
        /// </summary>
        private void tbxNote_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ScrollToEnd = !ScrollToEnd;
            if (ScrollToEnd)
            {
                tbxNote.ScrollToEnd();
            }
        }

        /// <summary>
        /// Once the main window has loaded, makes it the owner so this window stays above it
        /// without being topmost over the whole desktop.
        /// </summary>
        public void SetOwnerAndResetTopmost()
        {
            Window mainWindow = UP.WindowMain;
            if ((Owner == null) && (mainWindow.IsLoaded))
            {
                Owner = mainWindow;
                Topmost = false;
            }
        }

        /// <summary>
        /// Falls back to a message box when there is no main window or this window is disposed, and
        /// stays silent during application shutdown.
        /// </summary>
        private void AddRow_Intern(string aNote)
        {
            Window mainWindow = UP.WindowMain;
            if ((mainWindow == null) || this.IsDisposed())
            {
                if (!UP.IsApplicationShuttingDown)
                {
                    MsgBox(aNote);
                }
            }
            else 
            {
                try
                {
                    // Exceptions from AppendText are ignored; the show, scroll and Topmost steps
                    // below still run.
                    tbxNote.AppendText(aNote + UP.NewLine);
                }
                catch (Exception)
                {
                }
                // A hidden window is shown through UP.ShowWindow together with the main window; a
                // visible one only gets its owner set, once the main window has loaded.
                if (IsVisible)
                {
                    if ((Owner == null) && (mainWindow.IsLoaded))
                    {
                        Owner = mainWindow;
                    }
                }
                else
                {
                    UP.ShowWindow(this, mainWindow);
                }
                if ((ScrollToEnd))
                {
                    tbxNote.ScrollToEnd();
                }
                tbxNote.Update();               //sichtbar machen
                // Without an owner the window is kept topmost so it cannot fall behind other
                // windows; with an owner it is not topmost.
                Topmost = (Owner == null);
            }
        }        

        /// <summary>
        /// Neue Zeile in wndHinweis anzeigen. Ohne Prozentzeichen.
        /// </summary>
        /// <param name="aNote"></param>
        public void AddRow(string aNote)   // ohne %-Zeichen
        {            
            // Exactly one branch runs: directly on the UI thread, otherwise synchronously through
            // the dispatcher, unless the application is shutting down, in which case the line is
            // dropped.
            if (UP.IsMainThread == true)
            {
                AddRow_Intern(aNote);
            }
            if ((UP.IsApplicationShuttingDown == false) && (UP.IsMainThread == false))
            {
                Application.Current.Dispatcher.Invoke(
                    new Action<string>(AddRow_Intern), aNote);
            }
        }

        /// <summary>
        /// Only a visible window is searched; a hidden one keeps its text unchanged.
        /// </summary>
        private void RemoveRow_Intern(string aNote)
        {
            if (IsVisible)
            {
                // s is the search start; every occurrence of aNote followed by a newline is
                // removed, but only where it starts a line.
                int s = 0;
                string org = tbxNote.Text;
                string rem = aNote + UP.NewLine;
                while (true)
                {
                    int idx = org.IndexOf(rem, s);
                    
                    // search line from top
                    if (idx >= s)
                    {
                        // A match past position 0 counts only if a newline directly precedes it;
                        // otherwise the search resumes one character later. For example, with the
                        // lines "xab" and "ab" and the note "ab", the "ab" inside "xab" is skipped
                        // and the line "ab" is removed.
                        if (idx > 0)
                        {
                            if (idx < UP.NewLine.Length || org.Substring(idx - UP.NewLine.Length, UP.NewLine.Length) != UP.NewLine)
                            {
                                s = idx + 1;
                                idx = -1;
                            }
                        }
                        // s stays the same after a removal, so the loop searches the shortened
                        // text again from there and also removes repeated lines.
                        if (idx >= s)
                        {
                            org = org.Remove(idx, rem.Length);
                            tbxNote.Text = org;
                            // Hides the window once the last line is gone.
                            if (org == string.Empty)
                            {
                                Hide();
                            }
                            else
                                tbxNote.Update();               //sichtbar machen
                        }
                    }
                    else
                        break;  // idx < s
                }
            }
        }

        /// <summary>
        /// Wenn die Zeile aNote vorhanden ist, dann löschen.
        /// </summary>
        /// <param name="aNote"></param>
        public void RemoveRow(string aNote)     // ohne %-Zeichen
        {
            // Same thread handling as AddRow: direct on the UI thread, otherwise through the
            // dispatcher unless shutting down.
            if (UP.IsMainThread == true)
            {
                RemoveRow_Intern(aNote);
            }
            if ((UP.IsApplicationShuttingDown == false) && (UP.IsMainThread == false))
            {
                Application.Current.Dispatcher.Invoke(
                    new Action<string>(RemoveRow_Intern), aNote);
            }
        }


        #region on Wnd visible
        /// <summary>
        /// Saves the current bounds, then sizes this window to the full width of its monitor's work
        /// area. If a modal window is on the same monitor, the window takes the larger gap above or
        /// below it, or the gap above on a tie. For example, a work area from 0 to 1000 with the
        /// modal window from 300 to 500 gives 300 above and 500 below, so this window is placed at
        /// top 500 with height 500.
        /// </summary>
        public void VisibleWithWnd()
        {
            if (UP.WindowMain != null)
            {
                WinAPI.SetRectEmpty(out OldWndRect);
                
                // Alte Position sichern
                WinAPI.GetWindowRect(this.Handle, out OldWndRect);

                Window w = UP.GetModalWindow();
                IntPtr wHandle = IntPtr.Zero;
                WinAPI.RECT WndRect = new WinAPI.RECT();
                if (w != null)
                {
                    wHandle = new WindowInteropHelper(w).Handle;
                    WinAPI.GetWindowRect(wHandle, out WndRect);
                }

                IntPtr hMon_Modal = IntPtr.Zero;


                // MONITOR_DEFAULTTONEAREST returns the nearest monitor even when the window lies
                // off every screen.
                IntPtr hMon_Main = WinAPI.MonitorFromWindow(this.Handle, WinAPI.MONITOR_DEFAULTTONEAREST);
                if (wHandle != IntPtr.Zero)
                {
                    hMon_Modal = WinAPI.MonitorFromWindow(wHandle, WinAPI.MONITOR_DEFAULTTONEAREST);
                }


                if (hMon_Main != IntPtr.Zero)
                {
                    WinAPI.MONITORINFOEX mInfo = new WinAPI.MONITORINFOEX();
                    mInfo.cbSize = Marshal.SizeOf(mInfo);
                    // cbSize must be set before GetMonitorInfo so the call fills the extended
                    // structure; rcWork is the work area, which excludes the taskbar.
                    if (WinAPI.GetMonitorInfo(hMon_Main, ref mInfo))
                    {
                        WinAPI.RECT rect = mInfo.rcWork;
                        int top = rect.Top;
                        int height = rect.Bottom - rect.Top;
                        if (wHandle != IntPtr.Zero)
                        {
                            if (hMon_Main == hMon_Modal)
                            {
                                int oben = WndRect.Top - rect.Top;
                                int unten = rect.Bottom - WndRect.Bottom;

                                if (oben < unten)
                                {
                                    top = WndRect.Bottom;
                                    height = unten;
                                }
                                else
                                {
                                    height = oben;
                                }
                            }
                        }
                        WinAPI.SetWindowPos(this.Handle, IntPtr.Zero
                            , rect.Left
                            , top
                            , rect.Right - rect.Left
                            , height
                            , SWP_NOZORDER);
                    }
                }
                // Brought to the top even when no monitor information could be read.
                WinAPI.BringWindowToTop(this.Handle);
            }
        }

        /// <summary>
        /// Restores the bounds saved by VisibleWithWnd and then empties them, so a second call does
        /// nothing.
        /// </summary>
        public void CancelVisibleWithWnd()
        {
            if (!WinAPI.IsRectEmpty(ref OldWndRect))
            {
                WinAPI.SetWindowPos(this.Handle, IntPtr.Zero
                    , OldWndRect.Left
                    , OldWndRect.Top
                    , OldWndRect.Right - OldWndRect.Left
                    , OldWndRect.Bottom - OldWndRect.Top
                    , SWP_NOZORDER);
                WinAPI.SetRectEmpty(out OldWndRect);
            }
        }

        #endregion

        #region stdHinweis
        /// <summary>
        /// Created once together with the type; because Create can return null, every static
        /// wrapper below checks stdHinweis first.
        /// </summary>
        static wndHinweis stdHinweis = wndHinweis.Create("stdHinweis", Res.Hinweis);

        /// <summary>
        /// Neue Zeile in wndHinweis anzeigen. Ohne Prozentzeichen.
        /// Das Fenster wird automatisch sichtbar.
        /// </summary>
        /// <param name="aNote"></param>
        public static void StdHinweis(string aNote)
        {
            if (stdHinweis != null)
                stdHinweis.AddRow(aNote);
        }

        /// <summary>
        /// Neue Zeile in wndHinweis anzeigen.
        /// Text wird analog zu string.Format erstellt.
        ///  Das Fenster wird automatisch sichtbar.
        /// </summary>
        /// <param name="aFormat"></param>
        /// <param name="aArg"></param>
        public static void StdHinweis(string aFormat, params object[] aArg)
        {
            StdHinweis(string.Format(aFormat, aArg));
        }

        /// <summary>
        /// Eine Zeile im wndHinweis entfernen, wenn vorhanden.
        /// </summary>
        /// <param name="aNote"></param>
        public static void StdHinweisRemove(string aNote)
        {
            if (stdHinweis != null)
                stdHinweis.RemoveRow(aNote);
        }

        /// <summary>
        /// Eine Zeile im wndHinweis entfernen, wenn vorhanden.
        /// Text wird analog zu string.Format erstellt.
        /// </summary>
        /// <param name="aFormat"></param>
        /// <param name="aArg"></param>
        public static void StdHinweisRemove(string aFormat, params object[] aArg)
        {
            // Formats the same way as the formatting StdHinweis overload, so identical arguments
            // remove the line that call added.
            StdHinweisRemove(string.Format(aFormat, aArg));
        }

        /// <summary>
        /// hauptsächlich in wndMain aufrufen, bevor irgendwelche Hinweise erscheinen
        /// </summary>
        public static void StdHinweis_SetOwnerAndResetTopmost()
        {
            if (stdHinweis != null)
                stdHinweis.SetOwnerAndResetTopmost();
        }

        public static void StdHinweis_VisibleWithWnd()
        {
            if (stdHinweis != null)
                stdHinweis.VisibleWithWnd();
        }
        public static void StdHinweis_CancelVisibleWithWnd()
        {
            if (stdHinweis != null)
                stdHinweis.CancelVisibleWithWnd();
        }

        /// <summary>
        /// When aIfVisibleOnly is true, a hidden window keeps its current bounds.
        /// </summary>
        public static void StdHinweis_RestoreWindowWkSettings(bool aIfVisibleOnly)
        {
            if (stdHinweis != null && (!aIfVisibleOnly || stdHinweis.IsVisible))
            {
                stdHinweis.RestoreWindowWkSettings();
            }
        }
        #endregion
    }
}
