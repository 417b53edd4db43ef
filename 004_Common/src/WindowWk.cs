/*
 * WindowWk is a WPF window base class that registers each open instance in a static list, allows
 * only one instance per exact type unless MultiInstances is overridden, and saves or restores
 * position, size and state in a config file whose path comes from the commonWindowWkSettings
 * flags. The constructor subscribes to Initialized, SourceInitialized, Loaded and ContentRendered,
 * and the Initialized handler collects the child elements, translates button captions and restores
 * the stored placement. A hook on the Win32 message loop raises ResizeBegin, Resize and ResizeEnd
 * only while the user drags a border. Alt+P prints the window, and polled value snapshots report
 * edits to input controls. OnClosed saves the settings, stops polling and removes the instance
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.IO;
using System.Timers;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Common;

namespace Common
{
    public class WindowWk : Window, IDisposable
    {
        /// <summary>
        /// Win32 message ids handled by WndProc; each is matched against the raw message number
        /// passed to the hook.
        /// </summary>
        private const int WM_SIZE = 0x0005;
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;
        /// <summary>
        /// The four low bits of a WM_SYSCOMMAND wParam are used by the system, so WndProc masks
        /// them off before comparing with the SC_ values. For example, 0xF003 &amp; 0xFFF0 gives
        /// 0xF000, which matches SC_SIZE.
        /// </summary>
        private const int SC_MASK = 0xFFF0;
        private const int SC_SIZE = 0xF000;
        private const int SC_MOVE = 0xF010;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// True from WindowWk_Loaded1 until WindowWk_Loaded2 runs, so it is set while Loaded
        /// handlers added in between are running.
        /// </summary>
        private bool isInLoaded = false;
        /// <summary>
        /// Runs with a 1 ms interval at Background priority and drains BtnLaterClickList. This
        /// constructor overload starts the timer, so the first tick finds an empty list and stops
        /// it until LaterClick restarts it.
        /// </summary>
        private DispatcherTimer TmrLaterClick;
        /// <summary>
        /// Backing delegates for the custom events below; WndProc and WindowWk_ContentRendered
        /// invoke them directly.
        /// </summary>
        private EventHandler ResizeBeginEvent;
        private EventHandler ResizeEvent;
        private EventHandler ResizeEndEvent;
        private EventHandler ContentRenderedEvent;
        /// <summary>
        /// Set by a SC_SIZE system command and cleared by SC_MOVE and by WM_EXITSIZEMOVE. It gates
        /// the three resize events so that moving, maximizing or code-driven size changes raise
        /// none of them.
        /// </summary>
        private bool WndProc_SYSCOMMAND_SIZE = false;
        /// <summary>
        /// Polling timer for control changes, created once by IsControlsChangedWithEventInit and
        /// stopped and dropped in OnClosed.
        /// </summary>
        private DispatcherTimer ccTimer;
        /// <summary>
        /// The changed state last reported through ControlsChanged; ccTimer_Tick raises the event
        /// only when IsControlsChanged differs from it.
        /// </summary>
        private bool isControlChanged;
        private ControlsChangedEventHandler ControlsChangedEvents;
        /// <summary>
        /// Becomes true the first time ContentRendered_FirstTime is raised and is never reset,
        /// which limits the event to a single raise.
        /// </summary>
        private bool contentRendered_OK = false;
        private bool hasInvalidFrameworkElement = false;
        private Size designedClientSize;

        /// <summary>
        /// Matches the exact runtime type with ==, so windows of a derived class are not returned
        /// when the base type is passed. Returns an empty list when none is open.
        /// </summary>
        public static List<WindowWk> GetInstances(Type aType)
        {
            List<WindowWk> _instances = new List<WindowWk>();
            foreach (WindowWk wnd in Instances)
            {
                if (wnd.GetType() == aType)
                {
                    _instances.Add(wnd);
                }
            }
            return _instances;
        }

        /// <summary>
        /// Returns the first open window of exactly aType, or null. Asking this for a type whose
        /// MultiInstances is true throws instead of choosing one of several windows; GetInstances
        /// must be used for such types.
        /// </summary>
        public static WindowWk GetInstance (Type aType)
        {
            foreach (WindowWk wnd in Instances)
            {
                if (wnd.GetType() == aType)
                {
                    if (wnd.MultiInstances) throw new ProgrammersException("Diese Klasse kann mehrere Instanzen haben");
                    return wnd;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing for null, for windows not yet loaded, and for windows that are not
        /// minimized; otherwise it sets them back to Normal.
        /// </summary>
        public static void RestoreWndIfIconic (WindowWk aWnd)
        {
            if (aWnd != null && aWnd.IsLoaded && aWnd.WindowState == WindowState.Minimized)
            {
                aWnd.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// The constructor reads this and throws when a second instance of the same exact type is
        /// created while this is false. Derived classes override it to return true to allow several
        /// windows.
        /// </summary>
        protected virtual bool MultiInstances
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Name of the config section that holds one element per WindowWkSettingsKey.
        /// </summary>
        private string s_WindowWkSettingsSectionName = "WindowWkSettings";
        private bool restorePosition = true;
        private bool restoreSize = true;
        private bool isToggleWindow = false;
        private bool centerIfCantRestoreSettings = true;
        private bool canPrintWithAltP = true;
        /// <summary>
        /// Key of this window's element in the settings file. When empty, Restore sets it to the
        /// window's Name or else its type name. It also prefixes the keys of WriteSetting and
        /// ReadSetting and names the IniFile section read in OnSourceInitialized.
        /// </summary>
        protected string WindowWkSettingsKey = "";
        /// <summary>
        /// Built once by FillSettingsFileName and cached. It stays empty when building fails or
        /// Restore is skipped, and OnClosed then does not save.
        /// </summary>
        private string settingsFileName = "";
        /// <summary>
        /// Set by WndProc when a SC_CLOSE system command arrives and cleared again by session-end
        /// messages.
        /// </summary>
        public bool _isUserClosing = false;

        public bool ContentRendered_OK
        {
            get { return contentRendered_OK; }
            private set { contentRendered_OK = value; }
        }

        [Browsable(false)]
        public bool HasInvalidFrameworkElement
        {
            get { return hasInvalidFrameworkElement; }
            set { hasInvalidFrameworkElement = value; }
        }

        /// <summary>
        /// Returns IntPtr.Zero until the window's HWND has been created, which happens when it is
        /// first shown.
        /// </summary>
        [Browsable(false)]
        public IntPtr Handle
        {
            get
            {
                return new WindowInteropHelper(this).Handle;
            }
        }

        [Browsable(false)]
        public Size DesignedClientSize
        {
            get { return designedClientSize; }
            private set { designedClientSize = value; }
        }

        /// <summary>
        /// Delegates to UP.CanWindowResize. RestoreWindowWkSettingsFromSetting uses it together
        /// with IsToggleWindow to decide whether the stored size is applied.
        /// </summary>
        [Browsable(false)]
        public bool CanResize
        {
            get
            {
                return UP.CanWindowResize(this);
            }
        }

        [Browsable(false)]
        public bool IsUserClosing
        {
            get { return _isUserClosing; }
        }

        /// <summary>
        /// Null until WindowWk_Initialized fills it. TranslateChildFrameworkElements and
        /// IsControlsChangedInit enumerate it, so they need Initialized to have run.
        /// </summary>
        List<FrameworkElement> childFrameworkElements = null;
        [Browsable(false)]
        public List<FrameworkElement> ChildFrameworkElements
        {
            get
            {
                return childFrameworkElements;
            }
        }

        [Browsable(false)]
        public string SettingsFileName
        {
            get
            {
                return settingsFileName;
            }
        }

        /// <summary>
        /// Set when the stored state is Maximized; OnActivated applies the maximize and clears the
        /// flag.
        /// </summary>
        bool mustLaterMaximized = false;

        /// <summary>
        /// Incremented on every Loaded by WindowWk_Loaded1, so IsFirstLoaded is true only from the
        /// first Loaded until a second one occurs.
        /// </summary>
        int countLoaded = 0;
        public bool IsFirstLoaded
        {
            get
            {
                return countLoaded == 1;
            }
        }

        /// <summary>
        /// Incremented by WindowWk_Loaded2, which is subscribed later than WindowWk_Loaded1 and
        /// therefore runs after it on each Loaded.
        /// </summary>
        int countLoadedOver = 0;
        public int CountLoadedOver
        {
            get
            {
                return countLoadedOver;
            }
        }

        public bool IsInLoaded
        {
            get
            {
                return isInLoaded;
            }
        }

        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Dieses Fenster kann mit der Tastenkombination Alt+P gedruckt werden. Alt+Shift+P: Drucken mit Drucker-Dialog.")]
        [DefaultValue(true)]
        public bool CanPrintWithAltP
        {
            get
            {
                return canPrintWithAltP;
            }
            set
            {
                canPrintWithAltP = value;
            }
        }

        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Bei Fenstern, die nicht größenveränderbar sind, wird die Size nicht restauriert. Es sei denn, diese Eigenschaft ist true (z.B. bei Fenstern mit einer Taste 'Details')")]
        public bool IsToggleWindow
        {
            get
            {
                return isToggleWindow;
            }
            set
            {
                isToggleWindow = value;
            }
        }

        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Wenn die WindowWkSettings (Position, Größe, etc.) nicht restauriert werden können, wird das Fenster auf dem Monitor zentriert.")]
        public bool CenterIfCantRestoreWindowWkSettings
        {
            get
            {
                return centerIfCantRestoreSettings;
            }
            set
            {
                centerIfCantRestoreSettings = value;
            }
        }

        [Category("WindowWkSettings")]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Wird in WindowMainWk festgelegt und gilt auch für alle von WindowWk abgeleiteten Fenstern.")]
        public WindowWkSettings CommonWindowWkSettings_
        {
            get { return commonWindowWkSettings; }
        }

        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Bei Fenstern soll die Position restauriert werden.")]
        [DefaultValue(true)]
        public bool RestorePosition
        {
            get
            {
                return restorePosition;
            }
            set
            {
                restorePosition = value;
            }
        }

        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Bei Fenstern, die größenveränderbar sind, soll die Größe restauriert werden.")]
        [DefaultValue(true)]
        public bool RestoreSize
        {
            get
            {
                return restoreSize;
            }
            set
            {
                restoreSize = value;
            }
        }

        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Form.ResizeBegin nachempfunden.")]
        public event EventHandler ResizeBegin
        {
            // Lock-free add: read the current delegate, combine it with the new handler, and swap
            // the result in only if the field still holds the value that was read. If another
            // thread changed it meanwhile, CompareExchange returns the newer value and the loop
            // retries with it. The remove accessor and the other events below use the same loop
            // with Delegate.Remove.
            add
            {
                EventHandler comparand;
                EventHandler curVal = ResizeBeginEvent;
                do
                {
                    comparand = curVal;
                    EventHandler sum = (EventHandler)Delegate.Combine
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ResizeBeginEvent, sum, comparand);
                }
                while (curVal != comparand);
            }

            remove
            {
                EventHandler comparand;
                EventHandler curVal = ResizeBeginEvent;
                do
                {
                    comparand = curVal;
                    EventHandler difference = (EventHandler)Delegate.Remove
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ResizeBeginEvent, difference, comparand);
                }
                while (curVal != comparand);
            }
        }

        /// <summary>
        /// Raised for each WM_SIZE while a user border drag is in progress.
        /// </summary>
        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Form.Resize nachempfunden.")]
        public event EventHandler Resize
        {
            add
            {
                EventHandler comparand;
                EventHandler curVal = ResizeEvent;
                do
                {
                    comparand = curVal;
                    EventHandler sum = (EventHandler)Delegate.Combine
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ResizeEvent, sum, comparand);
                }
                while (curVal != comparand);
            }

            remove
            {
                EventHandler comparand;
                EventHandler curVal = ResizeEvent;
                do
                {
                    comparand = curVal;
                    EventHandler difference = (EventHandler)Delegate.Remove
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ResizeEvent, difference, comparand);
                }
                while (curVal != comparand);
            }
        }

        /// <summary>
        /// Raised on WM_EXITSIZEMOVE when the drag was a resize, right before the drag flag is
        /// cleared.
        /// </summary>
        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Form.ResizeEnd nachempfunden.")]
        public event EventHandler ResizeEnd
        {
            add
            {
                EventHandler comparand;
                EventHandler curVal = ResizeEndEvent;
                do
                {
                    comparand = curVal;
                    EventHandler sum = (EventHandler)Delegate.Combine
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ResizeEndEvent, sum, comparand);
                }
                while (curVal != comparand);
            }

            remove
            {
                EventHandler comparand;
                EventHandler curVal = ResizeEndEvent;
                do
                {
                    comparand = curVal;
                    EventHandler difference = (EventHandler)Delegate.Remove
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ResizeEndEvent, difference, comparand);
                }
                while (curVal != comparand);
            }
        }

        /// <summary>
        /// Raised from the first ContentRendered that finds at least one subscriber; if nobody is
        /// subscribed at that moment, ContentRendered_OK stays false.
        /// </summary>
        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("ContentRendered wird zum ersten Mal aufgerufen.")]
        public event EventHandler ContentRendered_FirstTime
        {
            add
            {
                EventHandler comparand;
                EventHandler curVal = ContentRenderedEvent;
                do
                {
                    comparand = curVal;
                    EventHandler sum = (EventHandler)Delegate.Combine
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ContentRenderedEvent, sum, comparand);
                }
                while (curVal != comparand);
            }

            remove
            {
                EventHandler comparand;
                EventHandler curVal = ContentRenderedEvent;
                do
                {
                    comparand = curVal;
                    EventHandler difference = (EventHandler)Delegate.Remove
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ContentRenderedEvent, difference, comparand);
                }
                while (curVal != comparand);
            }
        }

        /// <summary>
        /// Keys that an owned, non-modal WindowWk forwards to UP.WindowMain as a KeyDown in
        /// OnKeyDown.
        /// </summary>
        public static List<Key> HotKeys = new List<Key>();
        /// <summary>
        /// Every constructed window that has not yet closed: added in the constructor and removed
        /// in OnClosed, which throws if the window is missing.
        /// </summary>
        private static List<WindowWk> Instances = new List<WindowWk>();

        /// <summary>
        /// Global switch: when true, RestoreWindowWkSettingsFromSetting applies neither position
        /// nor size and SaveWindowWkSettings writes nothing.
        /// </summary>
        public static bool NoRestoreSizeAndPosition = false;
        /// <summary>
        /// Shared by all windows. With the default User | ExeFileName, FillSettingsFileName uses
        /// UP.UserSettingsFileName unchanged as the file.
        /// </summary>
        protected static WindowWkSettings commonWindowWkSettings = WindowWkSettings.User | WindowWkSettings.ExeFileName;

        /// <summary>
        /// Flags that choose the settings file location. ProgramPath outranks User for the
        /// directory, ExeFileName picks the exe name over the product name, User adds the user
        /// name, and Nowhere disables both restore and save.
        /// </summary>
        [Flags]
        public enum WindowWkSettings
        {
            Nowhere = 0,
            User = 1,
            ProgramPath = 2,
            ExeFileName = 4
        }

        public WindowWk()
        {
            // The check runs before this window is added to Instances, so only earlier windows of
            // the same exact type count.
            if (!MultiInstances && GetInstances(this.GetType()).Count > 0)
            {
                throw new ProgrammersException("MultiInstances=false: Es darf nur eine Instanz geben");
            }
            Instances.Add(this);
            // Created here because LaterClick only restarts it and relies on it already existing.
            TmrLaterClick = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 1), DispatcherPriority.Background, TmrLaterClick_Tick, this.Dispatcher);

            // Subscriptions are made in the constructor so they precede any added by derived
            // classes. WindowWk_Loaded2 is added later in WindowWk_Initialized, so it runs after
            // handlers added here and in between.
            this.Initialized += WindowWk_Initialized;
            SourceInitialized += new EventHandler(WindowWk_SourceInitialized);

            this.Loaded += WindowWk_Loaded1;
            this.ContentRendered += WindowWk_ContentRendered;
        }

        /// <summary>
        /// The parameterless constructor runs first, so the instance check and registration happen
        /// before the key is set. A non-empty key keeps Restore from deriving one.
        /// </summary>
        public WindowWk(string aWindowWkSettingsKey) : this()
        {
            WindowWkSettingsKey = aWindowWkSettingsKey;
        }

        /// <summary>
        /// Closing the window runs OnClosed, which saves the settings and removes it from
        /// Instances.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns true as soon as this window is
        /// reached. For a button inside a Grid in this window: button, then Grid, then this, giving
        /// true. The window itself and elements of other windows give false.
        /// </summary>
        public bool ContainsVisual(DependencyObject aDependencyObject)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(aDependencyObject);
            if (parent == null)
            {
                return false;
            }
            if (parent == this)
            {
                return true;
            }
            return ContainsVisual(parent);
        }

        /// <summary>
        /// For a target element outside this window it returns true; inside, only a Button with
        /// IsCancel set gives true. Input elements that are not DependencyObjects give false.
        /// </summary>
        public bool IsCanceled(IInputElement aNewInputElement)
        {
            if (aNewInputElement is DependencyObject)
            {
                DependencyObject dep = (DependencyObject)aNewInputElement;
                if (ContainsVisual(dep))
                {
                    return dep is Button && ((Button)dep).IsCancel;
                }
                else
                {
                    return true;
                }
            }
            else return false;
        }

        /// <summary>
        /// Replaces English captions, with or without the access-key underscore, by the Res texts.
        /// Each test reads the content again, so a caption changed by one test is checked against
        /// the following ones as well.
        /// </summary>
        public void TranslateChildFrameworkElements()
        {
            foreach (FrameworkElement fe in childFrameworkElements)
            {
                Button b = fe as Button;
                if (b != null)
                {
                    if (b.Content != null)
                    {
                        if (b.Content.ToString() == "_OK" ||
                            b.Content.ToString() == "OK")
                        {
                            b.Content = Res._OK;
                        }
                        if (b.Content.ToString() == "_Cancel" ||
                            b.Content.ToString() == "Cancel")
                        {
                            b.Content = Res._Abbruch;
                        }
                        if (b.Content.ToString() == "_Help" ||
                            b.Content.ToString() == "Help")
                        {
                            b.Content = Res._Hilfe;
                        }
                        if (b.Content.ToString() == "_Apply" ||
                            b.Content.ToString() == "Apply")
                        {
                            b.Content = Res.Übernehmen;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped in design mode or when the flags are Nowhere. The key must be settled before
        /// FillSettingsFileName and RestoreWindowWkSettings run, because both the stored element
        /// and the IniFile section use it.
        /// </summary>
        private void Restore()
        {
            if (!UP.DesignMode && commonWindowWkSettings != WindowWkSettings.Nowhere)
            {
                if (WindowWkSettingsKey == "")
                {
                    if (!string.IsNullOrEmpty(this.Name))
                    {
                        WindowWkSettingsKey = this.Name;
                    }
                    else
                    {
                        WindowWkSettingsKey = this.GetType().Name;
                    }
                }

                if (FillSettingsFileName())
                {
                    RestoreWindowWkSettings();
                }
            }
        }

        /// <summary>
        /// Runs at SourceInitialized, after Restore has applied the stored placement during
        /// Initialized, and passes the window to the Screen helpers.
        /// </summary>
        private void Restore2()
        {
            Screen.BringWindowToWorkingArea(this, 7);
            Screen.MoveWindowToNonHiddenScreen(this);
        }

        /// <summary>
        /// Order matters: the child list must exist before captions are translated. Restore runs
        /// before the window is shown, so the stored placement is in effect when it first appears.
        /// </summary>
        private void WindowWk_Initialized(object sender, EventArgs e)
        {
            childFrameworkElements = UP.GetChildFrameworkElements(this);
            TranslateChildFrameworkElements();
            Restore();
            this.Loaded += WindowWk_Loaded2;
        }

        private void WindowWk_SourceInitialized(object sender, EventArgs e)
        {
            Restore2();
        }

        /// <summary>
        /// An Icon set in XAML or code is kept; only a missing one is replaced by UP.FirmIcon.
        /// </summary>
        private void WindowWk_Loaded1(object sender, RoutedEventArgs e)
        {
            countLoaded++;

            if (Icon == null)
            {
                Icon = UP.FirmIcon;
            }

            isInLoaded = true;
        }

        private void WindowWk_Loaded2(object sender, RoutedEventArgs e)
        {
            countLoadedOver++;
            isInLoaded = false;
        }

        private void WindowWk_ContentRendered(object sender, EventArgs e)
        {
            // Marks first, then raises, so a handler that triggers another render does not cause a
            // second raise.
            if (!ContentRendered_OK && ContentRenderedEvent != null)
            {
                ContentRendered_OK = true;
                ContentRenderedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// A user resize arrives as WM_SYSCOMMAND with SC_SIZE, then WM_ENTERSIZEMOVE, repeated
        /// WM_SIZE and finally WM_EXITSIZEMOVE. A title-bar move sends SC_MOVE, clearing the flag
        /// so that no resize events fire. The hook always returns zero and never sets aHandled, so
        /// WPF still processes every message.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr aHwnd, int aMsg, IntPtr aWParam, IntPtr aLParam, ref bool aHandled)
        {
            switch (aMsg)
            {
                case WM_SYSCOMMAND:
                    if (((int)aWParam & SC_MASK) == SC_CLOSE)
                    {
                        _isUserClosing = true;
                    }
                    if (((int)aWParam & SC_MASK) == SC_SIZE)
                    {
                        WndProc_SYSCOMMAND_SIZE = true;
                    }
                    if (((int)aWParam & SC_MASK) == SC_MOVE)
                    {
                        WndProc_SYSCOMMAND_SIZE = false;
                    }
                    break;

                // During logoff or shutdown the close is not counted as a user close, even if a
                // SC_CLOSE was seen before.
                case WM_QUERYENDSESSION:
                case WM_ENDSESSION:
                    _isUserClosing = false;
                    break;

                case WM_ENTERSIZEMOVE:
                    if (WndProc_SYSCOMMAND_SIZE)
                    {
                        if (ResizeBeginEvent != null)
                        {
                            ResizeBeginEvent(this, new EventArgs());
                        }
                    }
                    break;

                case WM_SIZE:
                    if (WndProc_SYSCOMMAND_SIZE)
                    {
                        if (ResizeEvent != null)
                        {
                            ResizeEvent(this, new EventArgs());
                        }
                    }
                    break;

                case WM_EXITSIZEMOVE:
                    if (WndProc_SYSCOMMAND_SIZE)
                    {
                        if (ResizeEndEvent != null)
                        {
                            ResizeEndEvent(this, new EventArgs());
                        }
                    }
                    // Cleared for every drag, so later WM_SIZE messages from maximizing or from
                    // code do not raise Resize.
                    WndProc_SYSCOMMAND_SIZE = false;
                    break;

            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// A disabled window refuses to close. The base call still runs, so Closing subscribers see
        /// Cancel already set to true.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!IsEnabled)
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The finally block runs even if a Closed handler throws, so the settings are still saved
        /// and the instance is deregistered. Saving needs a built file name, which Restore produces
        /// only outside design mode.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                base.OnClosed(e);
            }
            finally
            {
                if (!UP.DesignMode && settingsFileName != "" && commonWindowWkSettings != WindowWkSettings.Nowhere)
                {
                    SaveWindowWkSettings();
                }
                if (ccTimer != null)
                {
                    ccTimer.Stop();
                    ccTimer = null;
                }
                if (!Instances.Remove(this))
                {
                    // Reached only if the window was already removed, for example by a second
                    // OnClosed for the same window.
                    throw new ProgrammersException("'this' konnte nicht aus 'instances' gelöscht werden.");
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (CanPrintWithAltP)
            {
                // With Alt held, WPF reports the key as Key.System and puts the real key in
                // SystemKey, so both forms are tested.
                if ((e.Key == Key.P
                    || (e.Key == Key.System && e.SystemKey == Key.P))
                    && (e.KeyboardDevice.Modifiers & ModifierKeys.Alt) != 0)
                {
                    PrintDialog pd = new PrintDialog();
                    bool cancelPrinting = false;
                    // Only Alt+Shift+P shows the printer dialog; cancelling it skips printing.
                    // Plain Alt+P prints with the dialog's default queue and ticket.
                    if ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        cancelPrinting = !(pd.ShowDialog().GetValueOrDefault() == true);
                    }
                    if (!cancelPrinting)
                    {
                        Rect rect = UP.GetPrintableRect(pd);
                        PageImageableArea pia = pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket).PageImageableArea;
                        // Origin of the printable area on the page, or the page corner when the
                        // capabilities report none.
                        Point originalPoint = pia == null ? new Point(0, 0) : new Point(pia.OriginWidth, pia.OriginHeight);

                        // Layout values captured here are put back in the finally block, so the
                        // window looks the same on screen even if printing throws.
                        Transform transformation = this.LayoutTransform;
                        Size size = new Size(this.ActualWidth, this.ActualHeight);
                        ResizeMode resizeMode = ResizeMode;
                        SizeToContent sizeToContent = SizeToContent;
                        try
                        {
                            // Uniform scale that fits the window into the printable rect. Example:
                            // rect 700x1000 and window 1400x1000 gives min(0.5, 1) = 0.5, so the
                            // window prints at 700x500.
                            double scaleFactor = Math.Min(rect.Width / this.ActualWidth, rect.Height / this.ActualHeight);
                            bool isPortrait = rect.Width / rect.Height < 1;

                            this.LayoutTransform = new ScaleTransform(scaleFactor, scaleFactor);

                            double widthMargin = 0;
                            double heightMargin = 0;

                            // Leaves 10 % of the shorter page dimension as margin. In the 700x1000
                            // portrait example widthMargin is 70, the arrange size is 630x1000 and
                            // the origin moves 70 to the right.
                            if (isPortrait)
                            {
                                widthMargin = rect.Width * 0.1;
                            }
                            else
                            {
                                heightMargin = rect.Height * 0.1;
                            }
                            Size sizeMargin = new Size(rect.Width - widthMargin, rect.Height - heightMargin);

                            originalPoint.Offset(widthMargin, heightMargin);

                            // size anhand der Dimensionen anpassen
                            this.Measure(sizeMargin);
                            // Measure and Arrange apply the new transform and placement
                            // immediately, so PrintVisual captures the scaled layout.
                            this.Arrange(new Rect(originalPoint, sizeMargin));

                            pd.PrintVisual(this, UP.ProcessName);

                            UP.Dummy();
                        }
                        finally
                        {
                            this.LayoutTransform = transformation;
                            ResizeMode = resizeMode;
                            SizeToContent = sizeToContent;

                            // Re-measuring at the saved ActualWidth and ActualHeight from the
                            // origin puts the on-screen layout back after the transform is
                            // restored.
                            this.Measure(size);
                            this.Arrange(new Rect(new Point(0, 0), size));
                        }
                    }
                }
            }

            // Only owned, non-modal windows forward hot keys. A fresh KeyEventArgs is raised on
            // UP.WindowMain as KeyDownEvent so its handlers react as if the key had been pressed
            // there.
            if (!this.IsModal() && Owner != null)
            {
                if (HotKeys.Contains(e.Key))
                {
                    if (UP.WindowMain != null)
                    {
                        UP.WindowMain.RaiseEvent(new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = Keyboard.KeyDownEvent });
                    }
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Reads the per-window RenderModeSoftwareOnly entry (default false) and writes it
            // back, so the entry exists for later manual editing.
            bool useRenderModeSoftwareOnly = IniFile.GetSettingIniNoMsgBox<bool>("RenderModeSoftwareOnly", WindowWkSettingsKey, false);
            IniFile.SaveSettingIni<bool>("RenderModeSoftwareOnly", WindowWkSettingsKey, useRenderModeSoftwareOnly);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (useRenderModeSoftwareOnly)
            {
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }

            // The hook is added after the base call, once the HwndSource is set up, and from then
            // on every message passes through WndProc.
            base.OnSourceInitialized(e);
            source.AddHook(WndProc);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // A maximize recorded during restore is applied here, on activation, instead of in
            // RestoreWindowWkSettingsFromSetting, and only once.
            if (mustLaterMaximized)
            {
                WindowState = WindowState.Maximized;
                mustLaterMaximized = false;
            }
        }

        /// <summary>
        /// Builds and caches the settings path from the flags and returns false only when building
        /// throws. Example with ProgramPath only: &lt;startup path&gt;\&lt;product
        /// name&gt;_AllUsers.config. With User alone the directory is three levels above
        /// UP.UserSettingsFileName and the name ends in _&lt;user name&gt;.config. Because the
        /// result is cached, later flag changes do not affect this window.
        /// </summary>
        private bool FillSettingsFileName()
        {
            if (settingsFileName == "")
            {
                try
                {
                    string directory = "";
                    if ((commonWindowWkSettings & WindowWkSettings.ProgramPath) != 0)
                    {
                        directory = UP.ApplicationStartupPath;
                    }
                    else
                    {
                        // User together with ExeFileName uses the user settings file itself and
                        // returns early, skipping the name building below.
                        if ((commonWindowWkSettings & WindowWkSettings.User) != 0)
                        {
                            if ((commonWindowWkSettings & WindowWkSettings.ExeFileName) != 0)
                            {
                                directory = UP.UserSettingsFileName;
                                settingsFileName = directory;
                                return true;
                            }
                            else
                            {
                                directory = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(UP.UserSettingsFileName)));
                            }
                        }
                        else
                        {
                            // Neither ProgramPath nor User: a company folder under the
                            // machine-wide application data folder.
                            directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), UP.ApplicationCompanyName);
                        }
                    }

                    if ((commonWindowWkSettings & WindowWkSettings.ExeFileName) != 0)
                    {
                        directory = Path.Combine(directory, Path.GetFileName(UP.ApplicationExecutablePath));
                    }
                    else
                    {
                        directory = Path.Combine(directory, UP.ApplicationProductName);
                    }

                    if ((commonWindowWkSettings & WindowWkSettings.User) != 0)
                    {
                        directory += "_" + Environment.UserName + ".config";
                    }
                    else
                    {
                        directory += "_AllUsers.config";
                    }

                    settingsFileName = directory;
                    return true;
                }
                catch (Exception)
                {
                    settingsFileName = "";
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Writes only when the section exists and has the expected type; on the first run
        /// RestoreWindowWkSettingsFromSetting creates that section. Errors go to the console only,
        /// so a failed save does not disturb closing.
        /// </summary>
        private void SaveWindowWkSettings()
        {
            if (NoRestoreSizeAndPosition)
            {
                return;
            }

            try
            {
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
                { ExeConfigFilename = settingsFileName }, ConfigurationUserLevel.None);

                if (config.Sections[s_WindowWkSettingsSectionName] != null)
                {
                    ConfigurationSection section = config.GetSection(s_WindowWkSettingsSectionName);
                    if (section is WindowWkSettingsCfgSect)
                    {
                        WindowWkSettingsCfgSect windowWkSettingsCfgSect = (WindowWkSettingsCfgSect)section;

                        // Adds an element built from the window's current state under
                        // WindowWkSettingsKey; Modified mode writes back only what changed.
                        windowWkSettingsCfgSect.EleColl.Add
                            (new WindowWkSettingsCfgEle(WindowWkSettingsKey, this));

                        config.Save(ConfigurationSaveMode.Modified);
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.ToString());
            }
        }

        /// <summary>
        /// Returns true only when an element for the key was found and applied. A missing section
        /// is created and saved empty, which returns false so the caller can center the window. Any
        /// exception also gives false.
        /// </summary>
        private bool RestoreWindowWkSettingsFromSetting()
        {
            bool restored = false;
            try
            {
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
                { ExeConfigFilename = settingsFileName }, ConfigurationUserLevel.None);

                if (config.Sections[s_WindowWkSettingsSectionName] == null)
                {
                    WindowWkSettingsCfgSect windowWkSettingsCfgSect = new WindowWkSettingsCfgSect();

                    windowWkSettingsCfgSect.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
                    windowWkSettingsCfgSect.SectionInformation.RequirePermission = false;

                    config.Sections.Add(s_WindowWkSettingsSectionName, windowWkSettingsCfgSect);
                    config.Save(ConfigurationSaveMode.Full);
                }
                else
                {
                    ConfigurationSection section = config.GetSection(s_WindowWkSettingsSectionName);
                    if (section is WindowWkSettingsCfgSect)
                    {
                        WindowWkSettingsCfgSect windowWkSettingsCfgSect = (WindowWkSettingsCfgSect)section;

                        WindowWkSettingsCfgEle eleFound = windowWkSettingsCfgSect.EleColl[WindowWkSettingsKey];

                        if (eleFound != null)
                        {
                            if (!NoRestoreSizeAndPosition && RestorePosition)
                            {
                                Left = eleFound.Left;
                                Top = eleFound.Top;
                            }
                            if (!NoRestoreSizeAndPosition && RestoreSize)
                            {
                                // Inconsistent settings are thrown and caught at once, so
                                // UP.ExceptionHandler reports them while restoring continues with
                                // the window state.
                                try
                                {
                                    if (SizeToContent == SizeToContent.WidthAndHeight)
                                    {
                                        throw new ProgrammersException("{0}: Die Eigenschaften 'RestoreSize'={1} und 'SizeToContent'={2} und passen nicht zusammen.", this.ToString(), RestoreSize.ToString(), SizeToContent.ToString());
                                    }
                                    if (!CanResize && !IsToggleWindow)
                                    {
                                        throw new ProgrammersException("{0}: Die Eigenschaften 'RestoreSize'={1}, 'ResizeMode'={2} und 'IsToggleWindow'={3} passen nicht zusammen.", this.ToString(), RestoreSize.ToString(), ResizeMode.ToString(), IsToggleWindow.ToString());
                                    }
                                }
                                catch (Exception exc)
                                {
                                    UP.ExceptionHandler(exc);
                                }

                                // The size is applied only to resizable or toggle windows; for
                                // others only position and state are restored.
                                if (CanResize || IsToggleWindow)
                                {
                                    Width = eleFound.Width;
                                    Height = eleFound.Height;
                                }
                            }

                            // A stored Minimized state is ignored so the window never opens
                            // minimized; Maximized is deferred to OnActivated.
                            if (eleFound.WindowState != WindowState.Minimized)
                            {
                                if (eleFound.WindowState == WindowState.Maximized)
                                {
                                    //Nachdem beim Start einer WinForms-Anwendung eine maximierte WPF-Window geöffnet wird, sind beide (WPF, WinForms) Exe-Buttons in der Taskbar inaktiv (graue Symbole).
                                    //Die Window soll in diesem Fall maximiert geöffnet werden aber dann soll die WPF-Window wieder den Fokus bekommen.
                                    mustLaterMaximized = true;
                                }
                                else
                                {
                                    WindowState = eleFound.WindowState;
                                }
                            }
                            restored = true;
                        }
                    }
                }
                return restored;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// If nothing was restored and centering is on, the window is centered. Saving right away
        /// stores an element for the key, so on a first run the element exists before the window is
        /// closed.
        /// </summary>
        public void RestoreWindowWkSettings()
        {
            try
            {
                if (!RestoreWindowWkSettingsFromSetting())
                {
                    if (CenterIfCantRestoreWindowWkSettings)
                    {
                        Screen.CenterWindowOnScreen(this);
                    }
                }

                SaveWindowWkSettings();
            }
            catch (Exception exc)
            {
                UP.ExceptionHandler(exc);
            }
        }

        /// <summary>
        /// Returns null without showing a disposed window. The owner is set only when it is loaded,
        /// otherwise the dialog opens without one.
        /// </summary>
        public bool? ShowDialog(Window aOwner)
        {
            if (this.IsDisposed())
            {
                return null;
            }

            if (aOwner.IsLoaded)
            {
                //Der Owner ist erforderlich wenn, dann ShowDialog benutzt wird
                Owner = aOwner;
            }
            return base.ShowDialog();
        }

        /// <summary>
        /// The Obsolete attribute makes the compiler warn at each call site of this owner-less
        /// overload.
        /// </summary>
        [Obsolete]
        public bool? ShowDialog()
        {
            return base.ShowDialog();
        }

        public void Show(Window aOwner)
        {
            if (this.IsDisposed())
            {
                return;
            }

            // The owner is set only once its HWND exists; a null owner or one not yet shown leaves
            // Owner unchanged.
            if (aOwner != null && new WindowInteropHelper(aOwner).Handle != IntPtr.Zero)
            {
                //Der Owner ist erforderlich wenn, dann Show benutzt wird
                Owner = aOwner;
            }

            base.Show();
        }

        [Obsolete]
        public new void Show()
        {
            base.Show();
        }

        /// <summary>
        /// Stores aSetting in the programSettings section of UP.UserSettingsFileName under
        /// "&lt;WindowWkSettingsKey&gt;.&lt;aKey&gt;", for example key "WndX" and aKey "Zoom" give
        /// "WndX.Zoom". Existing entries are updated, missing ones added, and errors go to
        /// UP.ExceptionHandler.
        /// </summary>
        public void WriteSetting(string aKey, string aSetting)
        {
            try
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = UP.UserSettingsFileName;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                ConfigurationSection section = config.Sections["programSettings"];
                AppSettingsSection appSettings = section as AppSettingsSection;
                string newKey = WindowWkSettingsKey + "." + aKey;
                KeyValueConfigurationElement ele = appSettings.Settings[newKey];
                if (ele == null)
                {
                    appSettings.Settings.Add(newKey, aSetting);
                }
                else
                {
                    ele.Value = aSetting;
                }
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception exc)
            {
                UP.ExceptionHandler(exc);
            }
        }

        /// <summary>
        /// Returns true and sets aSetting only when the prefixed key exists; otherwise aSetting
        /// keeps the caller's value and the result is false.
        /// </summary>
        public bool ReadSetting(string aKey, ref string aSetting)
        {
            try
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = UP.UserSettingsFileName;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                ConfigurationSection section = config.Sections["programSettings"];
                AppSettingsSection appSettings = section as AppSettingsSection;
                string newKey = WindowWkSettingsKey + "." + aKey;
                KeyValueConfigurationElement ele = appSettings.Settings[newKey];
                if (ele != null)
                {
                    aSetting = ele.Value;
                    return true;
                }
            }
            catch (Exception exc)
            {
                UP.ExceptionHandler(exc);
            }
            return false;
        }

        /// <summary>
        /// The typed overloads leave aSetting unchanged when the key is missing. Parsing uses the
        /// current culture, and a parse exception is not caught here but goes to the caller.
        /// </summary>
        public void ReadSetting(string aKey, ref float aSetting)
        {
            string setting = "";
            if (ReadSetting(aKey, ref setting))
            {
                aSetting = float.Parse(setting);
            }
        }

        public void ReadSetting(string aKey, ref double aSetting)
        {
            string setting = "";
            if (ReadSetting(aKey, ref setting))
            {
                aSetting = double.Parse(setting);
            }
        }

        public void ReadSetting(string aKey, ref bool aSetting)
        {
            string setting = "";
            if (ReadSetting(aKey, ref setting))
            {
                aSetting = bool.Parse(setting);
            }
        }

        public void ReadSetting(string aKey, ref int aSetting)
        {
            string setting = "";
            if (ReadSetting(aKey, ref setting))
            {
                aSetting = int.Parse(setting);
            }
        }

        /// <summary>
        /// Buttons waiting for a deferred click, in call order.
        /// </summary>
        List<ButtonBase> BtnLaterClickList = new List<ButtonBase>();

        /// <summary>
        /// Defers the click to a later Background dispatcher pass, after pending input and layout
        /// work; several calls before the tick are clicked together in order.
        /// </summary>
        public void LaterClick(ButtonBase aButton)
        {
            BtnLaterClickList.Add(aButton);
            TmrLaterClick.Start();
        }

        private void TmrLaterClick_Tick(Object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();

            while (BtnLaterClickList.Count > 0)
            {
                BtnLaterClickList[0].RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                BtnLaterClickList.RemoveAt(0);
            }
        }

        /// <summary>
        /// changed is true when at least one tracked control differs from its snapshot, false when
        /// all match again.
        /// </summary>
        public delegate void ControlsChangedEventHandler(WindowWk sender, bool changed);

        /// <summary>
        /// Baseline value per tracked control, compared against the live value by IsControlChanged
        /// and IsControlsChanged.
        /// </summary>
        private Dictionary<Control, object> cc = new Dictionary<Control, object>();

        private void ControlsChangeEvent()
        {
            if (ControlsChangedEvents != null)
            {
                ControlsChangedEvents(this, isControlChanged);
            }
        }

        /// <summary>
        /// Matches the runtime type's Name exactly, so a subclass of TextBox returns null and is
        /// not tracked. A null value, such as an unset DatePicker or an indeterminate CheckBox,
        /// also keeps the control out of IsControlsChangedInit.
        /// </summary>
        private object IsControldChanged_GetValue(Control aControl)
        {
            string typestring = aControl.GetType().Name;

            if (typestring == typeof(CheckBox).Name) return (((CheckBox)aControl).IsChecked);
            else if (typestring == typeof(RadioButton).Name) return (((RadioButton)aControl).IsChecked);
            else if (typestring == typeof(ComboBox).Name) return (((ComboBox)aControl).SelectedIndex);
            else if (typestring == typeof(ListBox).Name) return (((ListBox)aControl).SelectedIndex);
            else if (typestring == typeof(TextBox).Name) return (((TextBox)aControl).Text);
            else if (typestring == typeof(Slider).Name) return (((Slider)aControl).Value);
            else if (typestring == typeof(DatePicker).Name) return (((DatePicker)aControl).SelectedDate);
            else return null;
        }

        [Category("WindowWkSettings")]
        [Browsable(true)]
        [Description("Nach dem Aufruf von IsControlsChangedWithEventInit() wird dieses Event Änderung des Zustandes ausgelöst.")]
        public event ControlsChangedEventHandler ControlsChanged
        {
            // Same lock-free add and remove loop as the resize events.
            add
            {
                ControlsChangedEventHandler comparand;
                ControlsChangedEventHandler curVal = ControlsChangedEvents;
                do
                {
                    comparand = curVal;
                    ControlsChangedEventHandler sum = (ControlsChangedEventHandler)Delegate.Combine
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ControlsChangedEvents, sum, comparand);
                }
                while (curVal != comparand);
            }

            remove
            {
                ControlsChangedEventHandler comparand;
                ControlsChangedEventHandler curVal = ControlsChangedEvents;
                do
                {
                    comparand = curVal;
                    ControlsChangedEventHandler difference = (ControlsChangedEventHandler)Delegate.Remove
                    (comparand, value);
                    curVal = System.Threading.Interlocked.CompareExchange(ref ControlsChangedEvents, difference, comparand);
                }
                while (curVal != comparand);
            }
        }

        /// <summary>
        /// Replaces all snapshots with the current values of every Control child except those
        /// passed in; it needs ChildFrameworkElements from Initialized.
        /// </summary>
        public void IsControlsChangedInit(params Control[] aNotUsedControls)
        {
            cc.Clear();

            foreach (var child in ChildFrameworkElements)
            {
                Control c = child as Control;
                if (c != null)
                {
                    if (!aNotUsedControls.Contains(c))
                    {
                        object value = IsControldChanged_GetValue(c);
                        if (value != null)
                        {
                            cc.Add(c, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After the new baseline, a previously reported change is withdrawn by raising
        /// ControlsChanged with false. The timer constructor starts polling at once, which is why
        /// no Start call follows.
        /// </summary>
        public void IsControlsChangedWithEventInit(params Control[] aNotUsedControls)
        {
            IsControlsChangedInit(aNotUsedControls);

            if (isControlChanged)
            {
                isControlChanged = false;
                ControlsChangeEvent();
            }

            // The 1 ms polling timer is made by the first call only; later calls reuse it, and
            // OnClosed stops it.
            if (ccTimer == null)
                ccTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 1), DispatcherPriority.Background, ccTimer_Tick, Dispatcher);
        }

        public void IsControlsChangedReset()
        {
            // Builds a new dictionary with the current values of the same controls and then swaps
            // it in, instead of writing into cc while enumerating its keys.
            Dictionary<Control, object> cc_ = new Dictionary<Control, object>();

            foreach (var item in cc.Keys)
            {
                cc_.Add(item, IsControldChanged_GetValue(item));
            }
            cc = cc_;
        }

        /// <summary>
        /// Adds the control when it is not tracked yet, so it is compared from now on, even if its
        /// value is null.
        /// </summary>
        public void IsControlsChangedReset(Control aControl)
        {
            cc[aControl] = IsControldChanged_GetValue(aControl);
        }

        /// <summary>
        /// A call with one Control binds to the overload above; this one handles two or more, or an
        /// array.
        /// </summary>
        public void IsControlsChangedReset(params Control[] aControls)
        {
            foreach (var aControl in aControls)
            {
                cc[aControl] = IsControldChanged_GetValue(aControl);
            }
        }

        private void ccTimer_Tick(object sender, EventArgs e)
        {
            // Raises ControlsChanged only on transitions, so a change held across ticks is
            // reported once and reverting the edit reports false.
            if (isControlChanged != IsControlsChanged())
            {
                isControlChanged = !isControlChanged;
                ControlsChangeEvent();
            }
        }

        /// <summary>
        /// Untracked controls always count as unchanged. object.Equals compares boxed values by
        /// value and strings by content.
        /// </summary>
        public bool IsControlChanged(Control aControl)
        {
            if (cc.Keys.Contains(aControl))
            {
                return !object.Equals(cc[aControl], IsControldChanged_GetValue(aControl));
            }
            else return false;
        }

        /// <summary>
        /// Edits that are reverted count as unchanged: a TextBox going from "a" to "ab" and back to
        /// "a" gives false again.
        /// </summary>
        public bool IsControlsChanged()
        {
            foreach (var cce in cc.Keys)
            {
                if (!object.Equals(cc[cce], IsControldChanged_GetValue(cce))) return true;
            }
            return false;
        }

        public void NotImplementedMsgBox()
        {
            MsgBox(Res.Nicht_implementiert);
        }

        /// <summary>
        /// The splash windows are hidden while the box is up, because MessageBox.Show blocks until
        /// it closes, and shown again afterwards. The caption is UP.ProcessName.
        /// </summary>
        public MessageBoxResult MsgBox(string aMessageboxText)
        {
            wndSplash.AllWndSplashVisible(false);
            MessageBoxResult mbr = MessageBox.Show(this, aMessageboxText, UP.ProcessName);
            wndSplash.AllWndSplashVisible(true);
            return mbr;
        }

        /// <remarks>evtl. sollte man die Verwendung von aMessageBoxDefault vermeiden, da diese Eigenschaft nur bei 2 und 3 Buttons
        ///          funktioniert, bei Messageboxen mit einem Button einfach "einfriert"!</remarks>
        public MessageBoxResult MsgBox(string aMessageboxText,
                                  MessageBoxButton aMessageBoxButton = MessageBoxButton.OK,
                                  MessageBoxImage aMessageBoxImage = MessageBoxImage.None,
                                  MessageBoxResult aMessageBoxDefault = MessageBoxResult.None)
        {
            // Calls that pass a MessageBoxButton as the second argument bind here; a single string
            // binds to the overload above.
            wndSplash.AllWndSplashVisible(false);
            MessageBoxResult mbr = MessageBox.Show(this, aMessageboxText, UP.ProcessName,
                                                   aMessageBoxButton, aMessageBoxImage, aMessageBoxDefault);
            wndSplash.AllWndSplashVisible(true);
            return mbr;
        }

        /// <remarks>evtl. sollte man die Verwendung von aMessageBoxDefault vermeiden, da diese Eigenschaft nur bei 2 und 3 Buttons
        ///          funktioniert, bei Messageboxen mit einem Button einfach "einfriert"!</remarks>
        public MessageBoxResult MsgBox(string aMessageboxText,
                                        string aCaption = null,
                                        MessageBoxButton aMessageBoxButton = MessageBoxButton.OK,
                                        MessageBoxImage aMessageBoxImage = MessageBoxImage.None,
                                        MessageBoxResult aMessageBoxDefault = MessageBoxResult.None)
        {
            // An empty or null caption falls back to UP.ProcessName.
            if (string.IsNullOrEmpty(aCaption))
            {
                aCaption = UP.ProcessName;
            }

            wndSplash.AllWndSplashVisible(false);
            MessageBoxResult mbr = MessageBox.Show(this, aMessageboxText, aCaption,
                                                   aMessageBoxButton, aMessageBoxImage, aMessageBoxDefault);
            wndSplash.AllWndSplashVisible(true);
            return mbr;
        }

        /// <summary>
        /// The helpers below are named after buttons, icon and default, and end with the answer
        /// that yields true. Each params variant formats the message with String.Format first, so
        /// braces in the message must be escaped when arguments are given.
        /// </summary>
        public void MsgBox_OK(string aMessage)
        {
            MsgBox(aMessage);
        }

        public void MsgBox_OK(string aMessage, params object[] args)
        {
            MsgBox_OK(String.Format(aMessage, args));
        }

        /// <summary>
        /// Passing a string caption selects the caption overload of MsgBox.
        /// </summary>
        public void MsgBox_Caption_OK(string aCaption, string aMessage)
        {
            MsgBox(aMessage, aCaption,
                   MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        public void MsgBox_Caption_OK(string aCaption, string aMessage, params object[] args)
        {
            MsgBox_Caption_OK(aCaption, String.Format(aMessage, args));
        }

        /// <summary>
        /// Binds to the MessageBoxButton overload, so the caption is UP.ProcessName.
        /// </summary>
        public void MsgBox_OK_Hand(string aMessage)
        {
            MsgBox(aMessage,
                   MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
        }

        public void MsgBox_OK_Hand(string aMessage, params object[] args)
        {
            MsgBox_OK_Hand(String.Format(aMessage, args));
        }

        public void MsgBox_Caption_OK_Hand(string aCaption, string aMessage)
        {
            MsgBox(aMessage, aCaption,
                   MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        public void MsgBox_Caption_OK_Hand(string aCaption, string aMessage, params object[] args)
        {
            MsgBox_Caption_OK_Hand(aCaption, String.Format(aMessage, args));
        }

        /// <summary>
        /// Default No: pressing Enter answers No, and true is returned only for Yes.
        /// </summary>
        public bool MsgBox_YesNo_DefaultNo_Yes(string aMessage)
        {
            return MsgBox(aMessage,
                   MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        public bool MsgBox_YesNo_DefaultNo_Yes(string aMessage, params object[] args)
        {
            return MsgBox_YesNo_DefaultNo_Yes(String.Format(aMessage, args));
        }

        /// <summary>
        /// Default Yes: pressing Enter answers Yes.
        /// </summary>
        public bool MsgBox_YesNo_DefaultYes_Yes(string aMessage)
        {
            return MsgBox(aMessage,
                   MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }

        public bool MsgBox_YesNo_DefaultYes_Yes(string aMessage, params object[] args)
        {
            return MsgBox_YesNo_DefaultYes_Yes(String.Format(aMessage, args));
        }

        /// <summary>
        /// No default button is passed, and any answer other than Yes gives false.
        /// </summary>
        public bool MsgBox_YesNo_Yes(string aMessage)
        {
            return MsgBox(aMessage,
                   MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None) == MessageBoxResult.Yes;
        }

        public bool MsgBox_YesNo_Yes(string aMessage, params object[] args)
        {
            return MsgBox_YesNo_Yes(String.Format(aMessage, args));
        }

        /// <summary>
        /// Shows an exclamation icon with OK and Cancel; true only for OK.
        /// </summary>
        public bool MsgBox_OKCancel_OK(string aMessage)
        {
            return MsgBox(aMessage,
                   MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.None) == MessageBoxResult.OK;
        }

        public bool MsgBox_OKCancel_OK(string aMessage, params object[] args)
        {
            return MsgBox_OKCancel_OK(String.Format(aMessage, args));
        }
    }
}
