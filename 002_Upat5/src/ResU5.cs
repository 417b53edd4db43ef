using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Upat5
{
  /// <summary>
  /// The string resources of Upat5 (ResU5.resx), in the pattern of Common.Res. Texts with {n} are
  /// string.Format patterns.
  /// </summary>
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
  public class ResU5
  {
    private static CultureInfo resourceCulture;
    private static ResourceManager resourceMan;

    internal ResU5()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static ResourceManager ResourceManager
    {
      get
      {
        if (ReferenceEquals(resourceMan, null))
        {
          ResourceManager manager = new ResourceManager("Upat5.ResU5", typeof(ResU5).Assembly);
          resourceMan = manager;
        }
        return resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static CultureInfo Culture
    {
      get
      {
        return resourceCulture;
      }
      set
      {
        resourceCulture = value;
      }
    }

    public static string Das_UPAT5_x_hat_auf_die_Konfigurationsabfrage_mit_Fehler_geantwortet_x
    {
      get
      {
        return ResourceManager.GetString("Das_UPAT5_x_hat_auf_die_Konfigurationsabfrage_mit_Fehler_geantwortet_x", resourceCulture);
      }
    }

    public static string Das_UPAT5_x_hat_auf_die_Konfigurationsabfrage_nicht_geantwortet_TimeOut_
    {
      get
      {
        return ResourceManager.GetString("Das_UPAT5_x_hat_auf_die_Konfigurationsabfrage_nicht_geantwortet_TimeOut_", resourceCulture);
      }
    }

    public static string Das_UPAT5_x_sendet_eine_Fehler_Quittung_Typ_x_Position_x_x
    {
      get
      {
        return ResourceManager.GetString("Das_UPAT5_x_sendet_eine_Fehler_Quittung_Typ_x_Position_x_x", resourceCulture);
      }
    }

    public static string Das_UPAT5_x_sendet_eine_Fehler_Quittung_Typ_x_x
    {
      get
      {
        return ResourceManager.GetString("Das_UPAT5_x_sendet_eine_Fehler_Quittung_Typ_x_x", resourceCulture);
      }
    }

    public static string Das_Wireless_Hosted_Network_ist_nicht_verfügbar_
    {
      get
      {
        return ResourceManager.GetString("Das_Wireless_Hosted_Network_ist_nicht_verfügbar_", resourceCulture);
      }
    }

    public static string Der_Dienst_Automatische_WLAN_Konfiguration_wlansvc_wurde_gestartet_usw
    {
      get
      {
        return ResourceManager.GetString("Der_Dienst_Automatische_WLAN_Konfiguration_wlansvc_wurde_gestartet_usw", resourceCulture);
      }
    }

    public static string Der_WLAN_Adapter_x_konnte_nicht_auf_IP_Adresse_x_und_Subnetzmaske_x_geändert_werden_
    {
      get
      {
        return ResourceManager.GetString("Der_WLAN_Adapter_x_konnte_nicht_auf_IP_Adresse_x_und_Subnetzmaske_x_geändert_werden_", resourceCulture);
      }
    }

    public static string Drahtlosnetzwerk_x_des_WLAN_Adapters_x_wurde_gelöscht_
    {
      get
      {
        return ResourceManager.GetString("Drahtlosnetzwerk_x_des_WLAN_Adapters_x_wurde_gelöscht_", resourceCulture);
      }
    }

    public static string Geben_Sie_die_Kennzeichnung_für_ein_hinzuzufügendes_UPAT_System_usw_
    {
      get
      {
        return ResourceManager.GetString("Geben_Sie_die_Kennzeichnung_für_ein_hinzuzufügendes_UPAT_System_usw_", resourceCulture);
      }
    }

    public static string Ihr_Rechner_verfügt_über_keinen_WLAN_Adapter_usw
    {
      get
      {
        return ResourceManager.GetString("Ihr_Rechner_verfügt_über_keinen_WLAN_Adapter_usw", resourceCulture);
      }
    }

    public static string Interface_x_IP_Adresse_auf_x_geändert
    {
      get
      {
        return ResourceManager.GetString("Interface_x_IP_Adresse_auf_x_geändert", resourceCulture);
      }
    }

    public static string Interface_x_Subnetzmaske_auf_x_geändert
    {
      get
      {
        return ResourceManager.GetString("Interface_x_Subnetzmaske_auf_x_geändert", resourceCulture);
      }
    }

    public static string Kein_WLAN_Adapter_installiert_
    {
      get
      {
        return ResourceManager.GetString("Kein_WLAN_Adapter_installiert_", resourceCulture);
      }
    }

    public static string Kein_WLAN_Adapter_mit_Hosted_Network_Fähigkeit_vorhanden_
    {
      get
      {
        return ResourceManager.GetString("Kein_WLAN_Adapter_mit_Hosted_Network_Fähigkeit_vorhanden_", resourceCulture);
      }
    }

    public static string Kein_WLAN_Interface_gefunden_
    {
      get
      {
        return ResourceManager.GetString("Kein_WLAN_Interface_gefunden_", resourceCulture);
      }
    }

    public static string Kein_symelia_Sender_gefunden_
    {
      get
      {
        return ResourceManager.GetString("Kein_symelia_Sender_gefunden_", resourceCulture);
      }
    }

    public static string Legen_Sie_das_Sender_System_fest_von_dem_Sie_Messdaten_erhalten_wollen_
    {
      get
      {
        return ResourceManager.GetString("Legen_Sie_das_Sender_System_fest_von_dem_Sie_Messdaten_erhalten_wollen_", resourceCulture);
      }
    }

    public static string Messwerte_werden_vom_UPAT_x_geholt_Bitte_Sender_nicht_von_Sensorik_trennen_Abbruch_mit_ESC_
    {
      get
      {
        return ResourceManager.GetString("Messwerte_werden_vom_UPAT_x_geholt_Bitte_Sender_nicht_von_Sensorik_trennen_Abbruch_mit_ESC_", resourceCulture);
      }
    }

    public static string Sender_System
    {
      get
      {
        return ResourceManager.GetString("Sender_System", resourceCulture);
      }
    }

    public static string Sender_System_hinzufügen
    {
      get
      {
        return ResourceManager.GetString("Sender_System_hinzufügen", resourceCulture);
      }
    }

    public static string Sender_System_löschen
    {
      get
      {
        return ResourceManager.GetString("Sender_System_löschen", resourceCulture);
      }
    }

    public static string Sender_im_Infrastruktur_Modus
    {
      get
      {
        return ResourceManager.GetString("Sender_im_Infrastruktur_Modus", resourceCulture);
      }
    }

    public static string Sind_Sie_ganz_sicher_dass_Sie_die_IP_Adresse_und_die_Subnetzmaske_des_WLAN_Adapters_x_an_das_symelia_Sender_Netz_x_anpassen_wollen_usw
    {
      get
      {
        return ResourceManager.GetString("Sind_Sie_ganz_sicher_dass_Sie_die_IP_Adresse_und_die_Subnetzmaske_des_WLAN_Adapters_x_an_das_symelia_Sender_Netz_x_anpassen_wollen_usw", resourceCulture);
      }
    }

    public static string UPAT5_x_Abschalt_Countdown_Noch_x_Minuten_
    {
      get
      {
        return ResourceManager.GetString("UPAT5_x_Abschalt_Countdown_Noch_x_Minuten_", resourceCulture);
      }
    }

    public static string UPAT5_x_Allgemeiner_Fehler_x
    {
      get
      {
        return ResourceManager.GetString("UPAT5_x_Allgemeiner_Fehler_x", resourceCulture);
      }
    }

    public static string UPAT5_x_Kalibrierungs_Fehler_x
    {
      get
      {
        return ResourceManager.GetString("UPAT5_x_Kalibrierungs_Fehler_x", resourceCulture);
      }
    }

    public static string UPAT5_x_NX_Sensorik_Allgemeiner_Fehler_x
    {
      get
      {
        return ResourceManager.GetString("UPAT5_x_NX_Sensorik_Allgemeiner_Fehler_x", resourceCulture);
      }
    }

    public static string WLAN_Adapter
    {
      get
      {
        return ResourceManager.GetString("WLAN_Adapter", resourceCulture);
      }
    }

    public static string Wählen_Sie_das_zu_verwendende_WLAN_Adapter_symelia_Paar_aus_
    {
      get
      {
        return ResourceManager.GetString("Wählen_Sie_das_zu_verwendende_WLAN_Adapter_symelia_Paar_aus_", resourceCulture);
      }
    }

    public static string Wählen_Sie_den_zu_verwendenden_WLAN_Adapter_aus_
    {
      get
      {
        return ResourceManager.GetString("Wählen_Sie_den_zu_verwendenden_WLAN_Adapter_aus_", resourceCulture);
      }
    }

    public static string Wählen_Sie_einen_WLAN_Adapter_aus_und_legen_Sie_das_Sender_System_fest_usw
    {
      get
      {
        return ResourceManager.GetString("Wählen_Sie_einen_WLAN_Adapter_aus_und_legen_Sie_das_Sender_System_fest_usw", resourceCulture);
      }
    }

    public static string x_Batterie_des_UPAT5_x_geht_zur_Neige_Noch_ca_x_Minuten_
    {
      get
      {
        return ResourceManager.GetString("x_Batterie_des_UPAT5_x_geht_zur_Neige_Noch_ca_x_Minuten_", resourceCulture);
      }
    }
  }
}
