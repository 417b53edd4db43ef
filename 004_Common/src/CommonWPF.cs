namespace Common
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public static class USBManager
    {
        private const short portUSB = 85;
        private static int checkSum;

        [DllImport("MATRIX32.DLL", CallingConvention=CallingConvention.StdCall, EntryPoint="Init_MatrixAPI")]
        private static extern short Init();
        [DllImport("MATRIX32.DLL", CallingConvention=CallingConvention.StdCall, EntryPoint="Release_MatrixAPI")]
        private static extern short Release();
        [DllImport("MATRIX32.DLL", CallingConvention=CallingConvention.StdCall, EntryPoint="Dongle_MemSize")]
        private static extern short Dongle_MemSize(short DngNr, short Port);
        [DllImport("MATRIX32.DLL", CallingConvention=CallingConvention.StdCall, EntryPoint="Dongle_Count")]
        private static extern short Dongle_Count(short Port);
        [DllImport("MATRIX32.DLL", CallingConvention=CallingConvention.StdCall, EntryPoint="Dongle_ReadDataEx")]
        private static extern short Dongle_ReadDataEx(int UserCode, ref int Data, short Fpos, short Count, short DngNr, short Port);
        [DllImport("MATRIX32.DLL", CallingConvention=CallingConvention.StdCall, EntryPoint="Dongle_ReadSerNr")]
        private static extern int Dongle_ReadSerNr(int UserCode, short DngNr, short Port);

        static USBManager()
        {
            checkSum = CheckSum;
        }
        private static int CheckSum
        {
            get
            {
                char[] chars = "<DONGLE_USER_CODE_SEED>".ToCharArray();
                int num = 0x47ad;
                for (int i = 0; i < chars.Length; i = checked(i + 1))
                {
                    num = checked(num + Convert.ToInt16(chars[i]));
                    if (i <= 10)
                    {
                        num = checked(num * 2);
                    }
                    else
                    {
                        num = checked(num - 0x18);
                    }
                }
                return (num / 10);
            }
        }
        public static int GetCount()
        {
            int num = 0;
            try
            {
                Init();
                try
                {
                    num = Dongle_Count(portUSB);
                }
                finally
                {
                    Release();
                }
            }
            catch
            {
            }
            return num;
        }
        public static int[] GetIDs()
        {
            int[] numArray = null;
            try
            {
                Init();
                try
                {
                    int dngNr = Dongle_Count(portUSB);
                    if (dngNr > 0)
                    {
                        numArray = new int[dngNr];
                        int num2 = 0;
                        for (short i = 0; i < dngNr; i = checked((short)(i + 1)))
                        {
                            numArray[num2++] = Dongle_ReadSerNr(checkSum, checked((short)(i + 1)), portUSB);
                        }
                    }
                }
                finally
                {
                    Release();
                }
            }
            catch
            {
            }
            return numArray;
        }
        public static bool DataTest(short aVarNumber, int aVarBits)
        {
            int num;
            bool flag = false;
            try
            {
                Init();
                try
                {
                    for (int i = 0; i < Dongle_Count(portUSB); i = checked(i + 1))
                    {
                        int num3 = 0;
                        if (Dongle_ReadDataEx(checkSum, ref num3, aVarNumber, (short)1, checked((short)(i + 1)), portUSB) == 1)
                        {
                            num = num3 & aVarBits;
                            if (num == aVarBits)
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    Release();
                }
            }
            catch
            {
            }
            return flag;
        }
        public static int[] GetData(short aLfdNr)
        {
            int[] numArray = null;
            try
            {
                Init();
                try
                {
                    short count = checked((short)(Dongle_MemSize(aLfdNr, portUSB) / 4));
                    if (count > 0)
                    {
                        numArray = new int[count];
                        if (Dongle_ReadDataEx(checkSum, ref numArray[0], 1, count, aLfdNr, portUSB) == count)
                        {
                            return numArray;
                        }
                    }
                }
                finally
                {
                    Release();
                }
            }
            catch
            {
            }
            return numArray;
        }
    }

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    public class Res
    {
        private static CultureInfo resourceCulture;
        private static ResourceManager resourceMan;

        internal Res()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("Common.Res", typeof(Res).Assembly);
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

        public static string _Abbruch
        {
            get
            {
                return ResourceManager.GetString("_Abbruch", resourceCulture);
            }
        }

        public static string _Hilfe
        {
            get
            {
                return ResourceManager.GetString("_Hilfe", resourceCulture);
            }
        }

        public static string _OK
        {
            get
            {
                return ResourceManager.GetString("_OK", resourceCulture);
            }
        }

        public static string _x_aktiviert
        {
            get
            {
                return ResourceManager.GetString("_x_aktiviert", resourceCulture);
            }
        }

        public static string _x_Aktivierung_fehlgeschlagen_
        {
            get
            {
                return ResourceManager.GetString("_x_Aktivierung_fehlgeschlagen_", resourceCulture);
            }
        }

        public static string _x_deaktiviert
        {
            get
            {
                return ResourceManager.GetString("_x_deaktiviert", resourceCulture);
            }
        }

        public static string _x_Deaktivierung_fehlgeschlagen_
        {
            get
            {
                return ResourceManager.GetString("_x_Deaktivierung_fehlgeschlagen_", resourceCulture);
            }
        }

        public static string _x_x_suchen
        {
            get
            {
                return ResourceManager.GetString("_x_x_suchen", resourceCulture);
            }
        }

        public static string _x_x_wird_geladen_
        {
            get
            {
                return ResourceManager.GetString("_x_x_wird_geladen_", resourceCulture);
            }
        }

        public static string Access_Datenbanken_mdb_
        {
            get
            {
                return ResourceManager.GetString("Access_Datenbanken_mdb_", resourceCulture);
            }
        }

        public static string Achtung_Datenträger_x_ist_nicht_leer_Wollen_Sie_ihn_trotzdem_verwenden_
        {
            get
            {
                return ResourceManager.GetString("Achtung_Datenträger_x_ist_nicht_leer_Wollen_Sie_ihn_trotzdem_verwenden_", resourceCulture);
            }
        }

        public static string Achtung_Datenträger_x_ist_nicht_leer_x
        {
            get
            {
                return ResourceManager.GetString("Achtung_Datenträger_x_ist_nicht_leer_x", resourceCulture);
            }
        }

        public static string Achtung_Sie_können_nicht_auf_x_schreiben_x
        {
            get
            {
                return ResourceManager.GetString("Achtung_Sie_können_nicht_auf_x_schreiben_x", resourceCulture);
            }
        }

        public static string Alle_Dateien_
        {
            get
            {
                return ResourceManager.GetString("Alle_Dateien_", resourceCulture);
            }
        }

        public static string Alles_markieren
        {
            get
            {
                return ResourceManager.GetString("Alles_markieren", resourceCulture);
            }
        }

        public static string Änderungen_speichern_
        {
            get
            {
                return ResourceManager.GetString("Änderungen_speichern_", resourceCulture);
            }
        }

        public static string Auf_x_sind_nur_noch_x_MByte_frei_Benötigt_werden_aber_ca_x_MByte_
        {
            get
            {
                return ResourceManager.GetString("Auf_x_sind_nur_noch_x_MByte_frei_Benötigt_werden_aber_ca_x_MByte_", resourceCulture);
            }
        }

        public static string Authentifizierung
        {
            get
            {
                return ResourceManager.GetString("Authentifizierung", resourceCulture);
            }
        }

        public static string Beim_Lesen_der_User_Konfigurations_Datei_x_trat_ein_Fehler_auf_Die_Datei_wurde_gelöscht_
        {
            get
            {
                return ResourceManager.GetString("Beim_Lesen_der_User_Konfigurations_Datei_x_trat_ein_Fehler_auf_Die_Datei_wurde_gelöscht_", resourceCulture);
            }
        }

        public static string Benutzer_Informationen
        {
            get
            {
                return ResourceManager.GetString("Benutzer_Informationen", resourceCulture);
            }
        }

        public static string Benutzerabbruch
        {
            get
            {
                return ResourceManager.GetString("Benutzerabbruch", resourceCulture);
            }
        }

        public static string Benutzerhinweis_x
        {
            get
            {
                return ResourceManager.GetString("Benutzerhinweis_x", resourceCulture);
            }
        }

        public static string Benutzername
        {
            get
            {
                return ResourceManager.GetString("Benutzername", resourceCulture);
            }
        }

        public static string Bild_Dateien_bmp_jpg_gif_ico_png_wdp_tiff_
        {
            get
            {
                return ResourceManager.GetString("Bild_Dateien_bmp_jpg_gif_ico_png_wdp_tiff_", resourceCulture);
            }
        }

        public static string Bitte_genau_eine_Datei_auswählen_
        {
            get
            {
                return ResourceManager.GetString("Bitte_genau_eine_Datei_auswählen_", resourceCulture);
            }
        }

        public static string Bitte_leeren_Sie_den_Ordner_x_
        {
            get
            {
                return ResourceManager.GetString("Bitte_leeren_Sie_den_Ordner_x_", resourceCulture);
            }
        }

        public static string Bitte_legen_Sie_einen_leeren_Datenträger_ein_oder_leeren_Sie_den_Ordner_x_
        {
            get
            {
                return ResourceManager.GetString("Bitte_legen_Sie_einen_leeren_Datenträger_ein_oder_leeren_Sie_den_Ordner_x_", resourceCulture);
            }
        }

        public static string Bitte_wählen_Sie_eine_vorhandene_Datenbank_aus_
        {
            get
            {
                return ResourceManager.GetString("Bitte_wählen_Sie_eine_vorhandene_Datenbank_aus_", resourceCulture);
            }
        }

        public static string Bitte_wählen_Sie_eine_vorhandene_Datenbank_aus_oder_drücken_Sie_auf_Abbruch_wenn_Sie_eine_neue_Datenbank_erstellen_wollen_
        {
            get
            {
                return ResourceManager.GetString("Bitte_wählen_Sie_eine_vorhandene_Datenbank_aus_oder_drücken_Sie_auf_Abbruch_wenn_Sie_eine_neue_Datenbank_erstellen_wollen_", resourceCulture);
            }
        }

        public static string Bitte_warten_
        {
            get
            {
                return ResourceManager.GetString("Bitte_warten_", resourceCulture);
            }
        }

        public static string CSV_Dateien_csv_
        {
            get
            {
                return ResourceManager.GetString("CSV_Dateien_csv_", resourceCulture);
            }
        }

        public static string Das_kann_lange_dauern_
        {
            get
            {
                return ResourceManager.GetString("Das_kann_lange_dauern_", resourceCulture);
            }
        }

        public static string Das_kann_sehr_lange_dauern_
        {
            get
            {
                return ResourceManager.GetString("Das_kann_sehr_lange_dauern_", resourceCulture);
            }
        }

        public static string Das_kann_sehr_sehr_lange_dauern_
        {
            get
            {
                return ResourceManager.GetString("Das_kann_sehr_sehr_lange_dauern_", resourceCulture);
            }
        }

        public static string Das_Programm_wurde_gestartet_während_das_Standard_Splash_Fenster
        {
            get
            {
                return ResourceManager.GetString("Das_Programm_wurde_gestartet_während_das_Standard_Splash_Fenster", resourceCulture);
            }
        }

        public static string Das_Programm_wurde_zu_schnell_hintereinander_mehrfach_gestartet_
        {
            get
            {
                return ResourceManager.GetString("Das_Programm_wurde_zu_schnell_hintereinander_mehrfach_gestartet_", resourceCulture);
            }
        }

        public static string Das_Programm_x_läuft_bereits_Das_erneute_Starten_des_Programms_wird_abgebrochen_
        {
            get
            {
                return ResourceManager.GetString("Das_Programm_x_läuft_bereits_Das_erneute_Starten_des_Programms_wird_abgebrochen_", resourceCulture);
            }
        }

        public static string Das_Programm_x_läuft_bereits_wird_aber_weil_es_hängt_oder_ohne_MainWindowHandle_ist_abgebrochen_
        {
            get
            {
                return ResourceManager.GetString("Das_Programm_x_läuft_bereits_wird_aber_weil_es_hängt_oder_ohne_MainWindowHandle_ist_abgebrochen_", resourceCulture);
            }
        }

        public static string Das_Programm_x_Version_x_x_auf_dem_Rechner_x_mit_dem_Betriebssystem_x_wurde_vom_Benutzer_x_gestartet_Benutzt_x_Version_x_und_user_config_x_Verwendet_NET_Framework_Version_x
        {
            get
            {
                return ResourceManager.GetString("Das_Programm_x_Version_x_x_auf_dem_Rechner_x_mit_dem_Betriebssystem_x_wurde_vom_Benutzer_x_gestartet_Benutzt_x_Version_x_und_user_config_x_Verwendet_NET_Framework_Version_x", resourceCulture);
            }
        }

        public static string Das_Programm_x_wurde_beendet_
        {
            get
            {
                return ResourceManager.GetString("Das_Programm_x_wurde_beendet_", resourceCulture);
            }
        }

        public static string Datei_x_existiert_bereits_
        {
            get
            {
                return ResourceManager.GetString("Datei_x_existiert_bereits_", resourceCulture);
            }
        }

        public static string Datei_x_existiert_bereits_Überschreiben_
        {
            get
            {
                return ResourceManager.GetString("Datei_x_existiert_bereits_Überschreiben_", resourceCulture);
            }
        }

        public static string Datenbank_x_Tabelle_x_Fehler_x_
        {
            get
            {
                return ResourceManager.GetString("Datenbank_x_Tabelle_x_Fehler_x_", resourceCulture);
            }
        }

        public static string Datum
        {
            get
            {
                return ResourceManager.GetString("Datum", resourceCulture);
            }
        }

        public static string DBASE_Dateien_dbf_
        {
            get
            {
                return ResourceManager.GetString("DBASE_Dateien_dbf_", resourceCulture);
            }
        }

        public static string Der_Benutzer_hat_das_Programm_abgebrochen_
        {
            get
            {
                return ResourceManager.GetString("Der_Benutzer_hat_das_Programm_abgebrochen_", resourceCulture);
            }
        }

        public static string Der_Druckertreiber_für_den_Drucker_x_liefert_kein_DefaultPrintTicket_usw
        {
            get
            {
                return ResourceManager.GetString("Der_Druckertreiber_für_den_Drucker_x_liefert_kein_DefaultPrintTicket_usw", resourceCulture);
            }
        }

        public static string Die_Anwendung_muss_beendet_und_neu_gestartet_werden_
        {
            get
            {
                return ResourceManager.GetString("Die_Anwendung_muss_beendet_und_neu_gestartet_werden_", resourceCulture);
            }
        }

        public static string Die_Datei_x_ist_nicht_vorhanden_
        {
            get
            {
                return ResourceManager.GetString("Die_Datei_x_ist_nicht_vorhanden_", resourceCulture);
            }
        }

        public static string Die_Datei_x_ist_nicht_vorhanden_Soll_sie_neu_angelegt_werden_
        {
            get
            {
                return ResourceManager.GetString("Die_Datei_x_ist_nicht_vorhanden_Soll_sie_neu_angelegt_werden_", resourceCulture);
            }
        }

        public static string Die_Datei_x_konnte_nicht_in_den_Papierkorb_verschoben_werden_x
        {
            get
            {
                return ResourceManager.GetString("Die_Datei_x_konnte_nicht_in_den_Papierkorb_verschoben_werden_x", resourceCulture);
            }
        }

        public static string Die_Datenbank_x_ist_nicht_vorhanden_Soll_sie_neu_angelegt_werden_
        {
            get
            {
                return ResourceManager.GetString("Die_Datenbank_x_ist_nicht_vorhanden_Soll_sie_neu_angelegt_werden_", resourceCulture);
            }
        }

        public static string Die_Logbuch_Datei_konnte_nicht_an_den_Programmentwickler_gemailt_werden_x
        {
            get
            {
                return ResourceManager.GetString("Die_Logbuch_Datei_konnte_nicht_an_den_Programmentwickler_gemailt_werden_x", resourceCulture);
            }
        }

        public static string Die_Logbuch_Datei_wurde_mit_Zustimmung_des_Bedieners_an_den_Programmentwickler_gemailt_
        {
            get
            {
                return ResourceManager.GetString("Die_Logbuch_Datei_wurde_mit_Zustimmung_des_Bedieners_an_den_Programmentwickler_gemailt_", resourceCulture);
            }
        }

        public static string Dieses_Programm_benötigt_eine_Windows_Version_x_oder_größer_Ihre_Windows_Version_ist_x_
        {
            get
            {
                return ResourceManager.GetString("Dieses_Programm_benötigt_eine_Windows_Version_x_oder_größer_Ihre_Windows_Version_ist_x_", resourceCulture);
            }
        }

        public static string Eingabe_einer_Zahl_im_Bereich_von_x_bis_x_erwartet_
        {
            get
            {
                return ResourceManager.GetString("Eingabe_einer_Zahl_im_Bereich_von_x_bis_x_erwartet_", resourceCulture);
            }
        }

        public static string Eingabe_eines_Datums_im_Bereich_von_x_bis_x_erwartet_
        {
            get
            {
                return ResourceManager.GetString("Eingabe_eines_Datums_im_Bereich_von_x_bis_x_erwartet_", resourceCulture);
            }
        }

        public static string Eingabe_eines_Datums_Uhrzeit_im_Bereich_von_x_bis_x_erwartet_
        {
            get
            {
                return ResourceManager.GetString("Eingabe_eines_Datums_Uhrzeit_im_Bereich_von_x_bis_x_erwartet_", resourceCulture);
            }
        }

        public static string Eingabe_x
        {
            get
            {
                return ResourceManager.GetString("Eingabe_x", resourceCulture);
            }
        }

        public static byte[] Empty_mdb
        {
            get
            {
                return (byte[])ResourceManager.GetObject("Empty_mdb", resourceCulture);
            }
        }

        public static string Ende
        {
            get
            {
                return ResourceManager.GetString("Ende", resourceCulture);
            }
        }

        public static string Erweitert_
        {
            get
            {
                return ResourceManager.GetString("Erweitert_", resourceCulture);
            }
        }

        public static string Es_ist_ein_Fehler_aufgetreten_Bitte_senden_Sie_folgende_Informationen_an_den_Programmentwickler_
        {
            get
            {
                return ResourceManager.GetString("Es_ist_ein_Fehler_aufgetreten_Bitte_senden_Sie_folgende_Informationen_an_den_Programmentwickler_", resourceCulture);
            }
        }

        public static string Es_wurde_nichts_ausgewählt_
        {
            get
            {
                return ResourceManager.GetString("Es_wurde_nichts_ausgewählt_", resourceCulture);
            }
        }

        public static string Fehler
        {
            get
            {
                return ResourceManager.GetString("Fehler", resourceCulture);
            }
        }

        public static string Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_bereits_von_einem_anderen_Benutzer_geändert_
        {
            get
            {
                return ResourceManager.GetString("Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_bereits_von_einem_anderen_Benutzer_geändert_", resourceCulture);
            }
        }

        public static string Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_von_einem_anderen_Benutzer_gelöscht_
        {
            get
            {
                return ResourceManager.GetString("Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_von_einem_anderen_Benutzer_gelöscht_", resourceCulture);
            }
        }

        public static string Fehler_bei_x_
        {
            get
            {
                return ResourceManager.GetString("Fehler_bei_x_", resourceCulture);
            }
        }

        public static string Fehler_beim_Anlegen_der_Datei_
        {
            get
            {
                return ResourceManager.GetString("Fehler_beim_Anlegen_der_Datei_", resourceCulture);
            }
        }

        public static string Fehler_beim_Schreiben_in_Datei_x_
        {
            get
            {
                return ResourceManager.GetString("Fehler_beim_Schreiben_in_Datei_x_", resourceCulture);
            }
        }

        public static string Fehlerhafte_Eingabe
        {
            get
            {
                return ResourceManager.GetString("Fehlerhafte_Eingabe", resourceCulture);
            }
        }

        public static string Fertig
        {
            get
            {
                return ResourceManager.GetString("Fertig", resourceCulture);
            }
        }

        public static string Geben_Sie_ein_gültiges_Kennwort_ein_
        {
            get
            {
                return ResourceManager.GetString("Geben_Sie_ein_gültiges_Kennwort_ein_", resourceCulture);
            }
        }

        public static string Hier_können_Sie_dem_Programmentwickler_zusätzliche_Informationen_mitteilen___
        {
            get
            {
                return ResourceManager.GetString("Hier_können_Sie_dem_Programmentwickler_zusätzliche_Informationen_mitteilen___", resourceCulture);
            }
        }

        public static string Hinweis
        {
            get
            {
                return ResourceManager.GetString("Hinweis", resourceCulture);
            }
        }

        public static string Homepage
        {
            get
            {
                return ResourceManager.GetString("Homepage", resourceCulture);
            }
        }

        public static string Ihre_Datenbank_enthält_Fehler_
        {
            get
            {
                return ResourceManager.GetString("Ihre_Datenbank_enthält_Fehler_", resourceCulture);
            }
        }

        public static string Info_über_x
        {
            get
            {
                return ResourceManager.GetString("Info_über_x", resourceCulture);
            }
        }

        public static string INI_Dateien_ini_
        {
            get
            {
                return ResourceManager.GetString("INI_Dateien_ini_", resourceCulture);
            }
        }

        public static string Interface_x_DHCP_ausgeschaltet
        {
            get
            {
                return ResourceManager.GetString("Interface_x_DHCP_ausgeschaltet", resourceCulture);
            }
        }

        public static string Interface_x_DHCP_eingeschaltet
        {
            get
            {
                return ResourceManager.GetString("Interface_x_DHCP_eingeschaltet", resourceCulture);
            }
        }

        public static string Ja
        {
            get
            {
                return ResourceManager.GetString("Ja", resourceCulture);
            }
        }

        public static string Kann_nicht_in_das_Verzeichnis_x_schreiben_
        {
            get
            {
                return ResourceManager.GetString("Kann_nicht_in_das_Verzeichnis_x_schreiben_", resourceCulture);
            }
        }

        public static string Keine_Bilddatei_
        {
            get
            {
                return ResourceManager.GetString("Keine_Bilddatei_", resourceCulture);
            }
        }

        public static string Kennwort
        {
            get
            {
                return ResourceManager.GetString("Kennwort", resourceCulture);
            }
        }

        public static string Konnte_nicht_kopiert_werden_x
        {
            get
            {
                return ResourceManager.GetString("Konnte_nicht_kopiert_werden_x", resourceCulture);
            }
        }

        public static string Kultur
        {
            get
            {
                return ResourceManager.GetString("Kultur", resourceCulture);
            }
        }

        public static string Links
        {
            get
            {
                return ResourceManager.GetString("Links", resourceCulture);
            }
        }

        public static string Logbuch_Datei_mit_Fehlerbeschreibung_als_E_Mail_an_den_Programmentwickler_x_schicken_
        {
            get
            {
                return ResourceManager.GetString("Logbuch_Datei_mit_Fehlerbeschreibung_als_E_Mail_an_den_Programmentwickler_x_schicken_", resourceCulture);
            }
        }

        public static string Löschen
        {
            get
            {
                return ResourceManager.GetString("Löschen", resourceCulture);
            }
        }

        public static string Maximum
        {
            get
            {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }

        public static string Minimum
        {
            get
            {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }

        public static string Name_existiert_bereits
        {
            get
            {
                return ResourceManager.GetString("Name_existiert_bereits", resourceCulture);
            }
        }

        public static string Nein
        {
            get
            {
                return ResourceManager.GetString("Nein", resourceCulture);
            }
        }

        public static string Nicht_gefunden
        {
            get
            {
                return ResourceManager.GetString("Nicht_gefunden", resourceCulture);
            }
        }

        public static string Nicht_implementiert
        {
            get
            {
                return ResourceManager.GetString("Nicht_implementiert", resourceCulture);
            }
        }

        public static string Nicht_in_FILESTREAM_gefunden_x_
        {
            get
            {
                return ResourceManager.GetString("Nicht_in_FILESTREAM_gefunden_x_", resourceCulture);
            }
        }

        public static string Optionen
        {
            get
            {
                return ResourceManager.GetString("Optionen", resourceCulture);
            }
        }

        public static string PAEDUS_Dateien_dat_
        {
            get
            {
                return ResourceManager.GetString("PAEDUS_Dateien_dat_", resourceCulture);
            }
        }

        public static string Pfad_nicht_gefunden_
        {
            get
            {
                return ResourceManager.GetString("Pfad_nicht_gefunden_", resourceCulture);
            }
        }

        public static string Rechts
        {
            get
            {
                return ResourceManager.GetString("Rechts", resourceCulture);
            }
        }

        public static string Release
        {
            get
            {
                return ResourceManager.GetString("Release", resourceCulture);
            }
        }

        public static string Reserviert
        {
            get
            {
                return ResourceManager.GetString("Reserviert", resourceCulture);
            }
        }

        public static string Rückgängig
        {
            get
            {
                return ResourceManager.GetString("Rückgängig", resourceCulture);
            }
        }

        public static string Schlüssel
        {
            get
            {
                return ResourceManager.GetString("Schlüssel", resourceCulture);
            }
        }

        public static string Seite
        {
            get
            {
                return ResourceManager.GetString("Seite", resourceCulture);
            }
        }

        public static string Server_x_Datenbank_x_
        {
            get
            {
                return ResourceManager.GetString("Server_x_Datenbank_x_", resourceCulture);
            }
        }

        public static string Server_x_Datenbank_x_Tabelle_x_
        {
            get
            {
                return ResourceManager.GetString("Server_x_Datenbank_x_Tabelle_x_", resourceCulture);
            }
        }

        public static string Servername
        {
            get
            {
                return ResourceManager.GetString("Servername", resourceCulture);
            }
        }

        public static string Sie_haben_die_Abbruchtaste_x_betätigt_Wollen_Sie_den_Vorgang_x_wirklich_abbrechen_
        {
            get
            {
                return ResourceManager.GetString("Sie_haben_die_Abbruchtaste_x_betätigt_Wollen_Sie_den_Vorgang_x_wirklich_abbrechen_", resourceCulture);
            }
        }

        public static string Soll_das_Programm_x_jetzt_neu_gestartet_werden_
        {
            get
            {
                return ResourceManager.GetString("Soll_das_Programm_x_jetzt_neu_gestartet_werden_", resourceCulture);
            }
        }

        public static string Soll_die_Datei_x_wirklich_gelöscht_werden_
        {
            get
            {
                return ResourceManager.GetString("Soll_die_Datei_x_wirklich_gelöscht_werden_", resourceCulture);
            }
        }

        public static string SQL_Server_Authentifizierung
        {
            get
            {
                return ResourceManager.GetString("SQL_Server_Authentifizierung", resourceCulture);
            }
        }

        public static string Standard
        {
            get
            {
                return ResourceManager.GetString("Standard", resourceCulture);
            }
        }

        public static string Start
        {
            get
            {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }

        public static Icon T_T
        {
            get
            {
                return (Icon)ResourceManager.GetObject("T_T", resourceCulture);
            }
        }

        public static string TAR_Dateien_tar_tar
        {
            get
            {
                return ResourceManager.GetString("TAR_Dateien_tar_tar", resourceCulture);
            }
        }

        public static string Test_erfolgreich
        {
            get
            {
                return ResourceManager.GetString("Test_erfolgreich", resourceCulture);
            }
        }

        public static string Test_fehlgeschlagen_x_
        {
            get
            {
                return ResourceManager.GetString("Test_fehlgeschlagen_x_", resourceCulture);
            }
        }

        public static string Text_Dateien_txt_
        {
            get
            {
                return ResourceManager.GetString("Text_Dateien_txt_", resourceCulture);
            }
        }

        public static Bitmap TUNDT
        {
            get
            {
                return (Bitmap)ResourceManager.GetObject("TUNDT", resourceCulture);
            }
        }

        public static string Übernehmen
        {
            get
            {
                return ResourceManager.GetString("Übernehmen", resourceCulture);
            }
        }

        public static string Überschreiben_
        {
            get
            {
                return ResourceManager.GetString("Überschreiben_", resourceCulture);
            }
        }

        public static string unbekannt
        {
            get
            {
                return ResourceManager.GetString("unbekannt", resourceCulture);
            }
        }

        public static string Unbekannter_Datenbanktyp_
        {
            get
            {
                return ResourceManager.GetString("Unbekannter_Datenbanktyp_", resourceCulture);
            }
        }

        public static string Ungültige_Eingabe_
        {
            get
            {
                return ResourceManager.GetString("Ungültige_Eingabe_", resourceCulture);
            }
        }

        public static string Ungültiger_Dateiname_x_
        {
            get
            {
                return ResourceManager.GetString("Ungültiger_Dateiname_x_", resourceCulture);
            }
        }

        public static string Ungültiger_Zeitraum_
        {
            get
            {
                return ResourceManager.GetString("Ungültiger_Zeitraum_", resourceCulture);
            }
        }

        public static string Ungültiges_Kennwort_
        {
            get
            {
                return ResourceManager.GetString("Ungültiges_Kennwort_", resourceCulture);
            }
        }

        public static string Ungültiges_Laufwerk_x_
        {
            get
            {
                return ResourceManager.GetString("Ungültiges_Laufwerk_x_", resourceCulture);
            }
        }

        public static string Update
        {
            get
            {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }

        public static string Upgrade_der_User_Konfigurations_Datei_x_x_
        {
            get
            {
                return ResourceManager.GetString("Upgrade_der_User_Konfigurations_Datei_x_x_", resourceCulture);
            }
        }

        public static string Verbindung_mit_SQL_Server_herstellen
        {
            get
            {
                return ResourceManager.GetString("Verbindung_mit_SQL_Server_herstellen", resourceCulture);
            }
        }

        public static string Version
        {
            get
            {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }

        public static string Wählen_sie_die_zu_löschende_Datei_aus
        {
            get
            {
                return ResourceManager.GetString("Wählen_sie_die_zu_löschende_Datei_aus", resourceCulture);
            }
        }

        public static string WARNUNG_
        {
            get
            {
                return ResourceManager.GetString("WARNUNG_", resourceCulture);
            }
        }

        public static string Warnung_Datenträger_x_ist_fast_voll_
        {
            get
            {
                return ResourceManager.GetString("Warnung_Datenträger_x_ist_fast_voll_", resourceCulture);
            }
        }

        public static string Wert
        {
            get
            {
                return ResourceManager.GetString("Wert", resourceCulture);
            }
        }

        public static string Windows_Authentifizierung
        {
            get
            {
                return ResourceManager.GetString("Windows_Authentifizierung", resourceCulture);
            }
        }

        public static string Wollen_Sie_das_Programm_abbrechen_
        {
            get
            {
                return ResourceManager.GetString("Wollen_Sie_das_Programm_abbrechen_", resourceCulture);
            }
        }

        public static string XML_Dateien_xml_
        {
            get
            {
                return ResourceManager.GetString("XML_Dateien_xml_", resourceCulture);
            }
        }

        public static string Zusatz
        {
            get
            {
                return ResourceManager.GetString("Zusatz", resourceCulture);
            }
        }

        public static string Zusatz2
        {
            get
            {
                return ResourceManager.GetString("Zusatz2", resourceCulture);
            }
        }
    }
}
