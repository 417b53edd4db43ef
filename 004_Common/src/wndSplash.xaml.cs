/*
 * Splash and wait window that shows an info text, an optional status line and a label animated
 * through a RotateLabel. Besides instances created directly, one static standard splash is managed
 * by the StdWndSplash methods, which report misuse such as showing it twice through
 * UP.ExceptionHandler instead of throwing. AllWndSplashVisible hides or re-shows every open splash
 * window using a counter, so nested callers such as modal dialogs can hide them without bringing
 * them back too early. When called from another thread, AllWndSplashVisible marshals to the main
 * thread itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using System.ComponentModel;

namespace Common
{
    /// <summary>
    /// Interaction logic for wndSplash.xaml
    /// </summary>
    public partial class wndSplash : Window, IDisposable
    {
        /// <summary>
        /// Last status text set; kept between calls so that Animate without text redraws the
        /// previous status.
        /// </summary>
        string splashText = string.Empty;
        string statusText = string.Empty;
        /// <summary>
        /// True between Loaded and Closing; Animate does nothing outside this span.
        /// </summary>
        bool loaded = false;
        RotateLabel RotateLabel;

        #region Konstruktor
        public wndSplash()
        {
            try
            {
                InitializeComponent();
                this.RotateLabel = new RotateLabel(lblAnimate);
                tbkStatus.Text = string.Empty;
            }
            catch (Exception exp)
            {
                // Reports the error, closes the partly built window and rethrows, so construction
                // fails for the caller.
                UP.ExceptionHandler(exp);
                this.Close();
                throw exp;
            }
        }

        public wndSplash(string aSplashText) : this()
        {
            SplashText = aSplashText;
        }

        public void Dispose()
        {
            this.RotateLabel.Dispose();
            Close();
        }
        #endregion

        #region public properties
        public string SplashText
        {
            get { return splashText; }
            set 
            { 
                splashText = value;
                // Setting the text updates the visible info block at once.
                tbkInfo.Text = splashText;
            }
        }
        #endregion


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            imgFirm.Source = UP.FirmIcon;
            loaded = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            loaded = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        public void ShowAndUpdate()
        {
            Show();
            this.Update();
        }

        public void Animate(string aStatusText)
        {
            if (loaded)
            {
                // Null keeps the previous status text; an empty string collapses the status line,
                // and any other text shows it.
                if (aStatusText != null)
                {
                    statusText = aStatusText;
                }
                if (statusText == string.Empty)
                {
                    tbkStatus.SetCollapsed();
                }
                else
                {
                    tbkStatus.Text = statusText;
                    tbkStatus.SetVisible();
                }
                // Calls Animate(0) on the RotateLabel and then Update. AnimateNotUntil passes a
                // millisecond value instead and, unlike this method, does not check loaded.
                RotateLabel.Animate(0);
                this.Update();
            }
        }

        public void Animate()
        {
            Animate(null);
        }

        public void AnimateNotUntil(int aMilliSekunden)
        {
            RotateLabel.Animate(aMilliSekunden);
        }

        #region Standard wndSplash

        /// <summary>
        /// The standard splash. StdWndSplashShow sets it and StdWndSplashClose resets it to null,
        /// so only one exists at a time.
        /// </summary>
        static wndSplash stdWndSplash = null;

        public static bool IsStdWndSplash
        {
            get
            {
                return ((stdWndSplash != null) && !stdWndSplash.IsDisposed());
            }
        }

        public static void StdWndSplashShow()
        {
            try
            {
                if (stdWndSplash != null)
                {
                    // A second show is a usage error; the exception is caught below and only
                    // reported, and the existing splash stays.
                    throw new ProgrammersException("StdWndSplash existiert schon.");
                }
                else
                {
                    stdWndSplash = new wndSplash();
                    if (stdWndSplash != null)
                    {
                        stdWndSplash.Title = "ujhfrgioeljidcfgh9dfeg";
                        stdWndSplash.SplashText = string.Format(Res._x_x_wird_geladen_, UP.ApplicationProductName, UP.GetApplicationAssemblyVersionToString3());
                        stdWndSplash.ShowAndUpdate();
                    }
                }
            }
            catch (Exception exp)
            {
                UP.ExceptionHandler(exp);
            }
        }

        public static void StdWndSplashClose()
        {
            try
            {
                if (stdWndSplash == null)
                {
                    throw new ProgrammersException("StdWndSplash existiert nicht mehr.");
                }
                else
                {
                    // Dispose also disposes the RotateLabel, then closes the window.
                    stdWndSplash.Dispose();
                    stdWndSplash = null;
                }
            }
            catch (Exception exp)
            {
                UP.ExceptionHandler(exp);
            }
        }

        public static string StdWndSplashAnimate(string aStatusText)
        {
            try
            {
                if (stdWndSplash == null)
                {
                    throw new ProgrammersException("StdWndSplash existiert nicht.");
                }
                else
                {
                    // Returns the previous status text so a caller can restore it later by passing
                    // it back. On error an empty string is returned.
                    string oldStatus = stdWndSplash.statusText;
                    stdWndSplash.Animate(aStatusText);
                    return oldStatus;
                }
            }
            catch (Exception exp)
            {
                UP.ExceptionHandler(exp);
                return string.Empty;
            }
        }

        public static void StdWndSplashAnimate()
        {
            StdWndSplashAnimate(null);
        }

        public static void StdWndSplashAnimateIfExists()
        {
            // For code that may run without a standard splash: does nothing then, instead of
            // reporting an error.
            if (IsStdWndSplash)
                StdWndSplashAnimate();
        }

        public static void StdWndSplashAnimateNotUntil(int aMilliSekunden)
        {
            {
                try
                {
                    if (stdWndSplash == null)
                    {
                        throw new ProgrammersException("StdWndSplash existiert nicht.");
                    }
                    else
                    {
                        stdWndSplash.AnimateNotUntil(aMilliSekunden);
                    }
                }
                catch (Exception exp)
                {
                    UP.ExceptionHandler(exp);
                }
            }
        }
        #endregion





        #region WndSplash ausblenden

        /// <summary>
        /// Outstanding hide requests: each AllWndSplashVisible(false) adds one and each
        /// AllWndSplashVisible(true) removes one, and windows reappear only at zero. Example: two
        /// dialogs hide, giving 2; the first closes, giving 1, and the splashes stay hidden; the
        /// second closes, giving 0, and they are shown again.
        /// </summary>
        private static int hideCount = 0;

        private static void AllWndSplashVisibleMainThread(bool aVisible)
        {
            try
            {
                if (aVisible)
                {
                    if (hideCount <= 0)
                    {
                        // More shows than hides is reported as a usage error and leaves the count
                        // at zero.
                        throw new ProgrammersException("hideCount<=0");
                    }
                    else if (--hideCount == 0)
                    {
                        foreach (object o in Application.Current.Windows)
                        {
                            Window w = (Window)o;
                            if (w is wndSplash)
                            {
                                ((wndSplash)w).ShowAndUpdate();
                            }
                        }// of foreach
                    }
                }
                else
                {
                    // Hides every open splash window, including ones already hidden, and counts
                    // the request even when no splash window is open.
                    foreach (object o in Application.Current.Windows)
                    {
                        Window w = (Window)o;
                        if (w is wndSplash)
                        {
                            w.Hide();
                        }
                    }// of foreach
                    hideCount++;
                }
            }
            catch (Exception exp)
            {
                UP.ExceptionHandler(exp);
            }
        }

        /// <summary>
        /// Fenster vom Typ wndSplash ausblenden
        ///  / wieder einblenden
        /// </summary>
        /// <param name="aVisible"></param>
        public static void AllWndSplashVisible(bool aVisible)
        {
            // On the main thread the work runs directly. From another thread it goes through
            // Dispatcher.Invoke, which waits until the main thread has done it.
            if (UP.IsMainThread == true)        // Aufruf im MainThread
            {
                AllWndSplashVisibleMainThread(aVisible);
            }
            if (UP.IsMainThread == false)
            {
                Application.Current.Dispatcher.Invoke(
                    new Action<bool>(AllWndSplashVisibleMainThread), aVisible);
            }
        }
        #endregion

        #region Wartehinweis
        public static wndSplash WndSplashPleaseWait(Window aOwner, string aAddedText)
        {
            // The text is the added text, two line breaks and the please-wait resource; with null,
            // only the resource text is shown.
            wndSplash wndSplas = new wndSplash(
                ((aAddedText == null) ? 
                    string.Empty: 
                    (aAddedText + UP.NewLine + UP.NewLine))
                + Res.Bitte_warten_);
            try 
            {
                // Any exception from setting Owner is ignored, so the window is still shown, just
                // without an owner.
                wndSplas.Owner = aOwner; 
            } 
            catch 
            { 
            }
            wndSplas.ShowAndUpdate();
            // Nothing here closes the window again; the caller does so, for example through
            // Dispose.
            return wndSplas;
        }

        public static wndSplash WndSplashPleaseWait(Window aOwner)
        {
            return WndSplashPleaseWait(aOwner, null);
        }       
        #endregion
    }
}
