/*
 * A WPF dialog for choosing a WLAN adapter and a sender system, with buttons to add and remove
 * sender systems from the list. The constructor fills the adapter list from the WLAN client and
 * the sender list from a space-separated string, then preselects the requested entries. After the
 * dialog closes, the caller reads SelectedWlanInterface, SelectedUpat and the edited Upats string.
 * OK only closes the dialog when every visible list has a selection. Adding prompts through
 * wndInput until the text parses as a network class and subnet, then stores it in normalized form.
 */
using System;
using System.Windows;
using System.Linq;
using Common;

namespace Upat5
{    
   [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "xInputBox", Justification = "nichts dabei, wenn variable und Methode den gleichen Namen haben")]
   [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Anzahl der Codezeilen erst ansatzweise")]
   [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Im wesentliches von Windows vorgegeben")]
   public partial class wndWlan : WindowWk
   {
      #region Constructors

      /// <summary>
      /// If an interface name cannot be read, that interface is skipped. If the requested adapter
      /// or sender system is not in its list, the first entry is selected instead. Any other
      /// exception is reported, the window is closed and the exception is rethrown, so the caller
      /// never gets a half-initialised dialog.
      /// </summary>
      public wndWlan(string aDescription, string aWindowTitle, WlanClient aWlanClient, string aSelectedWlanInterfaceName, string aUpats, string aSelectedUpat, TWlanMode aWlanMode)
      {
         try 
         {
            InitializeComponent();

            Description   = aDescription;
            WindowTitle   = aWindowTitle;
            lblWlanInterfaces.Content = ResU5.WLAN_Adapter;
            lblUpats.Content          = ResU5.Sender_System;
            btnHinzufügen.Content     = ResU5.Sender_System_hinzufügen;
            btnLöschen.Content        = ResU5.Sender_System_löschen;            

            if (aWlanClient != null) 
            {
               foreach (WlanInterface wlanInterface in aWlanClient.Interfaces)
               {
                  try
                  {
                     cbbWlanInterfaces.Items.Add(wlanInterface.Name);
                  }
                  catch
                  {
                  }
               }
               
               if (cbbWlanInterfaces.Items.Contains(aSelectedWlanInterfaceName))
               { cbbWlanInterfaces.SelectedItem = aSelectedWlanInterfaceName; }
               else
               { if (cbbWlanInterfaces.Items.Count > 0) cbbWlanInterfaces.SelectedIndex = 0; }               
            }

            // Collapsing the adapter list also makes btnOK_Click skip the adapter check, because
            // that check only applies while the combo box is Visible.
            if (aWlanMode == TWlanMode.InfraViaMicrosoftWiFiDirectVirtualAdapter) 
            { Common.UP.Collapsed(lblWlanInterfaces, cbbWlanInterfaces); }
                       
            // This must come before the selection below, because the setter clears and refills
            // cbbUpats.
            Upats = aUpats;

            if (cbbUpats.Items.Contains(aSelectedUpat))
            { cbbUpats.SelectedItem = aSelectedUpat; }
            else
            { if (cbbUpats.Items.Count > 0) cbbUpats.SelectedIndex = 0; }                               
            // Delete is only possible when at least one sender system is listed; the add and
            // delete handlers keep this state up to date afterwards.
            btnLöschen.IsEnabled = (cbbUpats.Items.Count > 0);
         }
         catch (Exception lException) 
         {
            UP.ExceptionHandler(lException);
            Close();
            throw;
         }      
      }
      #endregion (Constructors)

      #region Properties

      /// <summary>
      /// liefert oder setzt den Fenstertext
      /// </summary>
      public string WindowTitle
      {
         get { return Title; }
         set 
         { 
            // A null title falls back to the application product name.
            if (value == null) 
            { Title = UP.ApplicationProductName; } 
            else 
            { Title = value; }
         }
      }

      /// <summary>
      /// Beschreibung die im Fenster angezeigt wird
      /// </summary>
      public string Description
      {
         get { return tbkDescription.Text; }
         set { tbkDescription.Text = value; }
      }

      public string SelectedWlanInterface
      {
         get
         {
            return cbbWlanInterfaces.SelectedItem as string;
         }
      }

      /// <summary>
      /// The getter joins the list items with single spaces, e.g. items "A" and "B" give "A B"; an
      /// empty list gives an empty string. The setter splits on spaces and drops empty entries, so
      /// "A  B " is loaded as the two items "A" and "B".
      /// </summary>
      public string Upats
      {
         get
         {
            string lReturn = string.Empty;
            var lItemCount = cbbUpats.Items.Count;
            for (int lIndex = 0; lIndex < lItemCount; lIndex++) 
            {
               if (lIndex != 0) { lReturn += " "; }
               lReturn += cbbUpats.Items[lIndex]; // ist immer ein String
            }
            return lReturn;
         }
         private set
         {
            cbbUpats.Items.Clear();
            foreach (var item in value.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries).ToList())
            {
               cbbUpats.Items.Add(item);
            }
         }
      }

      public string SelectedUpat
      {
         get
         {
            return cbbUpats.SelectedItem as string;
         }
      }

      private int MaxWidthPercent
      {
         get;
         set;
      }


      #endregion Properties

      #region Methods
      #region private

      /// <summary>
      /// bei Loaded und Closed nach im den wait SplashScreen ein- bzw. ausblenden 
      /// </summary>
      private void wndInput_Loaded(object sender, RoutedEventArgs e)
      {
         wndSplash.AllWndSplashVisible(false);
      }

      private void wndInput_Closed(object sender, EventArgs e)
      {
         // The splash is shown again only if the window had been loaded, so a window closed before
         // loading leaves the splash state unchanged.
         if (IsLoaded)
         {
            wndSplash.AllWndSplashVisible(true);
         }
      }

      /// <summary>
      /// überprüft vor der Rückgabe ob etwas ausgewählt ist
      /// </summary>
      private void btnOK_Click(object sender, RoutedEventArgs e)
      {
         // If a required selection is missing, the dialog bleeps and stays open.
         if (((cbbWlanInterfaces.Visibility == Visibility.Visible) && (cbbWlanInterfaces.SelectedItem == null)) || (cbbUpats.SelectedItem == null))
         { Common.UP.Bleep(BleepMode.Error); }
         else
         { DialogResult = true; }
      }

      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Keine Resourcen in WPF")]
      public static string xInputBox(Window aOwner, string aDescription, string aWindowTitle, string aDefault, int aMaxWidthPercent = 80)
      {
         try 
         {
            // Shows wndInput modally and returns its text only when the dialog result is true.
            // Cancelling returns null, and so does any exception, after it has been reported.
            using (wndInput lInputWindows = new wndInput(aDescription, aWindowTitle, aDefault, aMaxWidthPercent))
            {
               // wird das Fenster durch simpel Klick auf das kleine x gekillt liefert ShowDialog Nothing (in WPF ByVal soetwas nicht möglich)

               if (lInputWindows.ShowDialog(aOwner) == true)
               {
                  return lInputWindows.tbxInput.Text;
               }
               else
               {
                  return null;
               }
            }
         }
         catch (Exception lException) 
         {          
            UP.ExceptionHandler(lException);
            return null;
         }
      }
      #endregion private

      private void btnHinzufügen_Click(object sender, RoutedEventArgs e)
      {
         string   lStr;
         Upat5WLAN.ENetClass lClass;

         int      lSubnet;

         // Asks again until the input parses; a null result (cancel) leaves the list unchanged.
         do
         {
            lStr = wndInput.InputBox(this, ResU5.Geben_Sie_die_Kennzeichnung_für_ein_hinzuzufügendes_UPAT_System_usw_, WindowTitle, string.Empty);
            if (lStr == null) { return; }
         } while (!Upat5WLAN.NetzwerkStringToNetClassAndSubnetNumber(lStr, out lClass, out lSubnet));
         
         // The parsed values are turned back into a string, so the same system typed in different
         // forms ends up as the same canonical text, and the Contains check below can catch it as
         // a duplicate.
         lStr = Upat5WLAN.NetClassAndSubnetNumberToNetzwerkString(lClass, lSubnet);

         if (!cbbUpats.Items.Contains(lStr))
         {
            cbbUpats.Items.Add(lStr);
         }
         cbbUpats.SelectedItem = lStr;
         btnLöschen.IsEnabled = true;
      }

      private void btnLöschen_Click(object sender, RoutedEventArgs e)
      {
         int lIndex = cbbUpats.SelectedIndex;
         if (lIndex >= 0)
         {
            cbbUpats.Items.RemoveAt(lIndex);
            // The selection moves to the previous item, or stays at index 0. For example, removing
            // index 2 of 4 selects index 1; removing index 0 selects the new first item.
            if (cbbUpats.Items.Count > 0)
            { cbbUpats.SelectedIndex = lIndex - ((lIndex > 0) ? 1 : 0); }
            else
            { btnLöschen.IsEnabled = false; }
         }
      }
      #endregion Methods
   }
}
