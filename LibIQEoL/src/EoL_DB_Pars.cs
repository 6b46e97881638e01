/*
 * Defines the field-name sets of end-of-line result records for three kinds of unit and looks up a
 * stored value by field name. Each Get_EoL_Pars_ method builds a fresh list of new DB_Par objects
 * with only FieldName set, so filling Value in one list never touches another. GetDatabaseVal
 * reads from the entries held in cfg.DB_Result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lib_IQ_EoL
{
    public static class EoL_DB_Pars
    {
        /// <summary>
        /// Covers order data, serial numbers of assemblies, three firmware versions, calibration,
        /// friction and offset coefficients, assembly and function-test steps, FPY and HV test
        /// fields, and deviation-permit links.
        /// </summary>
        public static List<DB_Par> Get_EoL_Pars_MARSIQ()
        {
            // The strings are compared character by character when looked up. Editing spelling,
            // spacing, µ, ° or the typographic quotes therefore changes which keys find an entry.
            // Because matching is by substring, "Teilenummer" also hits "Teilenummer Messeinheit",
            // and whichever entry comes first in DB_Result is returned.
            return new List<DB_Par>() {new DB_Par("ID"),
            new DB_Par("Teilenummer"),
            new DB_Par("Bezeichnung"),
            new DB_Par("Auftragsnummer"),
            new DB_Par("Kunde Direkt"),
            new DB_Par("Endkunde"),
            new DB_Par("Bemerkung Auftrag"),
            new DB_Par("Bemerkung Kunde"),
            new DB_Par("Auftragswert"),
            new DB_Par("Auftragseingang"),
            new DB_Par("Erster bestätigter Termin"),
            new DB_Par("Aktueller Liefertermin"),
            new DB_Par("Kommissionsdatum"),
            new DB_Par("Nasskalibrierung"),
            new DB_Par("Oszillation"),
            new DB_Par("NF-Option"),
            new DB_Par("Option Tür"),
            new DB_Par("Revisionsstand"),
            new DB_Par("Serien-Nr MARS iQ"),
            new DB_Par("Serien-Nr Messeinheit"),
            new DB_Par("Serien-Nr Motorwelle"),
            new DB_Par("Luftlager-Nummer"),
            new DB_Par("Serien-Nr Motor komplett"),
            new DB_Par("Serien-Nr Encoder"),
            new DB_Par("Serien-Nr Nf-Sensor"),
            new DB_Par("Sachnummer Stativ"),
            new DB_Par("Serien-Nr Stativ"),
            new DB_Par("Serien-Nr Lift komplett"),
            new DB_Par("Serien-Nr Kugelgewindetrieb"),
            new DB_Par("Serien-Nr Linearmesssystem"),
            new DB_Par("Seriennummer Elektronikbox"),
            new DB_Par("Version Firmware 1 <µP1>"),
            new DB_Par("Version Firmware 2 <µP2>"),
            new DB_Par("Version Firmware 3 <µP3>"),
            new DB_Par("Bemerkung Prüfung"),
            new DB_Par("Drehmoment Kupplung(Nm)"),
            new DB_Par("Drosselung des Volumenstromes durchgeführt"),
            new DB_Par("Volumenstrom Q (l/min) | Systemdruck von 1,8 bar"),
            new DB_Par("Axiales Lagerspiel (µm)"),
            new DB_Par("Höhendiffernz Übertragungseinheit - Mutter (µm)"),
            new DB_Par("Parallelität (µm)"),
            new DB_Par("Koaxialität (µm)"),
            new DB_Par("PT100 (0 °C)"),
            new DB_Par("PT100 (100 °C)"),
            new DB_Par("PT100 (300 °C)"),
            new DB_Par("PT 100 (400 °C)"),
            new DB_Par("Temperatur-Offcet Motor <TMO> (°C)"),
            new DB_Par("Kalibrierkoeffizient <K1> (Nm/A)"),
            new DB_Par("Kalibrierkoeffizient <K2> (Nm/A)"),
            new DB_Par("Nf Drift <K50>"),
            new DB_Par("Kalibrierfaktor Nf <K51> (V/N)"),
            new DB_Par("Thermogap Konstante <K52> (µm/K)"),
            new DB_Par("dT Normalkraft Temperaturfühler <53> (°C)"),
            new DB_Par("Messwert Nf 500 g"),
            new DB_Par("Messwert Nf 100 g"),
            new DB_Par("Messwert Nf 250 g"),
            new DB_Par("Liftposition Offset <K54> (m)"),
            new DB_Par("Messwert Lift 25 µm"),
            new DB_Par("Messwert Lift 100 µm"),
            new DB_Par("Messwert Lift 1000 µm"),
            new DB_Par("Reibungskoeffizient <F17> (µNm*sec/rad)"),
            new DB_Par("Reibungskoeffizient <F18> (µNm*sec/rad)"),
            new DB_Par("Reibungskoeffizient <F19> (µNm*sec/rad)"),
            new DB_Par("Reibungskoeffizient <F20> (µNm*sec/rad)"),
            new DB_Par("Reibungskoeffizient <F21> (µNm*sec/rad)"),
            new DB_Par("Reibungskoeffizient <F22> (µNm*sec/rad)"),
            new DB_Par("Motor DC Offcet <K12> (Bit)"),
            new DB_Par("Motor DC Offcet <K13> (Bit)"),
            new DB_Par("Motor DC Offcet <K14> (Bit)"),
            new DB_Par("Signalwelligkeit Drehmoment <Mss> (µNm)"),
            new DB_Par("Amplitude TMC <MA> (Nm)"),
            new DB_Par("Magnetposition <W1> (rad)"),
            new DB_Par("Magnetposition <W2> (rad)"),
            new DB_Par("Drehmoment (µNm) bei n 1500 min-1"),
            new DB_Par("Kalibrierkoeffizient <K45> (mm)"),
            new DB_Par("Massenträgheitsmoment <K5> (kg*m²)"),
            new DB_Par("Prüfer"),
            new DB_Par("Kommission gedruckt"),
            new DB_Par("Grundaufbau"),
            new DB_Par("Aufbau Messeinheit"),
            new DB_Par("Justage"),
            new DB_Par("Inbetriebnahme"),
            new DB_Par("Rheologische Prüfung"),
            new DB_Par("Gerät im Versand"),
            new DB_Par("Kommissionierung"),
            new DB_Par("Prozesskette gestört"),
            new DB_Par("Referenz (Q-Report)"),
            new DB_Par("Fehlerbeschreibung"),
            new DB_Par("Beschreibung der Störung"),
            new DB_Par("NRTL Zertifiziert"),
            new DB_Par("RoHS Declaration"),
            new DB_Par("Teilenummer Messeinheit"),
            new DB_Par("Montage Lagerystem"),
            new DB_Par("Überprüfung Volumenstrom Q (l/min)"),
            new DB_Par("Einstellung des axialen Lagerspiels"),
            new DB_Par("Montage Encoder modular"),
            new DB_Par("Montage Schnellkupplung"),
            new DB_Par("Überprüfung Vollständigkeit Kupplung"),
            new DB_Par("Montage \"Übertragungseinheit\" (006-2367)"),
            new DB_Par("Optische überprüfung des Axialer Schlag"),
            new DB_Par("Vixierung „Befestigungsmutter“ (006-2053)"),
            new DB_Par("Einstellung Scheibe „Encoder“ (006-2812)"),
            new DB_Par("Einstellung Encodersignal"),
            new DB_Par("Montage Motor"),
            new DB_Par("Montage Nf-Sensor"),
            new DB_Par("Montage \"Hubmagnet montiert\" (006-2096)"),
            new DB_Par("Ausrichtung \"Hubmagnet montiert\" (006-2096)"),
            new DB_Par("Funktionstest Initialisierung Motor"),
            new DB_Par("Funktionstest Encoder"),
            new DB_Par("Drehmoment bei 1500 min-1"),
            new DB_Par("Funktionstest Motortemperatur"),
            new DB_Par("Bestimmung der Reibungskorrektur"),
            new DB_Par("Motor Dauerlauf"),
            new DB_Par("Funktionstest „Übertragungseinheit“ (006-2095)"),
            new DB_Par("Funktionstest „Kraftsensor K2“ (006-3171)"),
            new DB_Par("Feld FPY Ja/Nein"),
            new DB_Par("Beschreibung, warum FPY nicht OK"),
            new DB_Par("Abnahme durch Mitarbeiter"),
            new DB_Par("Feld HV Test"),
            new DB_Par("Abweicherlaubnis zugewiesen"),
            new DB_Par("Link zur Abweicherlaubnis"),
            new DB_Par("Link zur Abweicherlaubnis 2"),
            new DB_Par("Link zur Abweicherlaubnis 3"),
            new DB_Par("Link zur Abweicherlaubnis 4"),
            };
        }

        /// <summary>
        /// Differs from the MARSIQ set in several ways. It adds Re-Design, repair and case fields,
        /// motor gains K15 to K17, and zero-point and measuring-gap variances. It lists two
        /// firmware versions, PT100 points at 0, 50, 100 and 200 °C, and friction coefficients F21
        /// to F23. It has no normal-force, lift or K2 fields.
        /// </summary>
        public static List<DB_Par> Get_EoL_Pars_VTIQ()
        {
            return new List<DB_Par>() {new DB_Par("ID"),
            new DB_Par("Teilenummer"),
            new DB_Par("Bezeichnung"),
            new DB_Par("Re-Design"),
            new DB_Par("Auftragsnummer"),
            new DB_Par("Kunde Direkt"),
            new DB_Par("Endkunde"),
            new DB_Par("Bemerkung Auftrag"),
            new DB_Par("Bemerkung Kunde"),
            new DB_Par("Auftragswert"),
            new DB_Par("Auftragseingang"),
            new DB_Par("Erster bestätigter Termin"),
            new DB_Par("Aktueller Liefertermin"),
            new DB_Par("Kommissionsdatum"),
            new DB_Par("Nasskalibrierung"),
            new DB_Par("Oszillation"),
            new DB_Par("Revisionsstand"),
            new DB_Par("Serien-Nr VTiQ"),
            new DB_Par("Serien-Nr Messeinheit"),
            new DB_Par("Serien-Nr Motorwelle"),
            new DB_Par("Luftlager-Nummer"),
            new DB_Par("Serien-Nr Motor komplett"),
            new DB_Par("Serien-Nr Encoder"),
            new DB_Par("Seriennummer Leiterplatte"),
            new DB_Par("Version Firmware 1 <µP1>"),
            new DB_Par("Version Firmware 2 <µP2>"),
            new DB_Par("Bemerkung Prüfung"),
            new DB_Par("Kalibrierkoeffizient <K1> (Nm/A)"),
            new DB_Par("Drehmoment Kupplung(Nm)"),
            new DB_Par("Drosselung des Volumenstromes durchgeführt"),
            new DB_Par("Volumenstrom Q (l/min) | Systemdruck von 1,8 bar"),
            new DB_Par("Axiales Lagerspiel (µm)"),
            new DB_Par("Höhendiffernz Übertragungseinheit - Mutter (µm)"),
            new DB_Par("Parallelität (µm)"),
            new DB_Par("Koaxialität (µm)"),
            new DB_Par("PT100 (0 °C)"),
            new DB_Par("PT100 (50 °C)"),
            new DB_Par("PT100 (100 °C)"),
            new DB_Par("PT 100 (200 °C)"),
            new DB_Par("Temperatur-Offcet Motor <TMO> (°C)"),
            new DB_Par("Reibungskoeffizient <F21> (µNm*sec/rad)"),
            new DB_Par("Reibungskoeffizient <F22> (µNm*sec/rad)"),
            new DB_Par("Reibungskoeffizient <F23> (µNm*sec/rad)"),
            new DB_Par("Motor DC Offcet <K12> (Bit)"),
            new DB_Par("Motor DC Offcet <K13> (Bit)"),
            new DB_Par("Motor DC Offcet <K14> (Bit)"),
            new DB_Par("Signalwelligkeit Drehmoment<Mss>(µNm)"),
            new DB_Par("Amplitude TMC<MA>(Nm)"),
            new DB_Par("Magnetposition<M1>(rad)"),
            new DB_Par("Motor Gain 1 <K15> (A/Bit)"),
            new DB_Par("Motor Gain 2 <K16> (A/Bit)"),
            new DB_Par("Motor Gain 3 <K17> (A/Bit)"),
            new DB_Par("Drehmoment (µNm) bei n 1500 min-1"),
            new DB_Par("Kalibrierkoeffizient <K45> (mm)"),
            new DB_Par("Massenträgheitsmoment <K5> (kg*m²)"),
            new DB_Par("Prüfer"),
            new DB_Par("Kommission gedruckt"),
            new DB_Par("Grundaufbau"),
            new DB_Par("Aufbau Messeinheit"),
            new DB_Par("Justage"),
            new DB_Par("Inbetriebnahme"),
            new DB_Par("Rheologische Prüfung"),
            new DB_Par("Gerät im Versand"),
            new DB_Par("Kommissionierung"),
            new DB_Par("Prozesskette gestört"),
            new DB_Par("Referenz (Q-Report)"),
            new DB_Par("Reparaturgerät"),
            new DB_Par("Reparatur-Job-Nummer"),
            new DB_Par("CASE Nummer"),
            new DB_Par("Fehlerbeschreibung"),
            new DB_Par("Beschreibung der Störung"),
            new DB_Par("Varianz Nullpunkt Nr 1 (µm)"),
            new DB_Par("Varianz Nullpunkt Nr 2 (µm)"),
            new DB_Par("Varianz Nullpunkt Nr 3 (µm)"),
            new DB_Par("Varianz Messspalt 1 mm Nr 1 (µm)"),
            new DB_Par("Varianz Messspalt 1 mm Nr 2 (µm)"),
            new DB_Par("Varianz Messspalt 1 mm Nr 3 (µm)"),
            new DB_Par("NRTL Zertifiziert"),
            new DB_Par("RoHS Declaration"),
            new DB_Par("Abweicherlaubnis zugewiesen"),
            new DB_Par("Link zur Abweicherlaubnis"),
            new DB_Par("Link zur Abweicherlaubnis 2"),
            new DB_Par("Link zur Abweicherlaubnis 3"),
            new DB_Par("Link zur Abweicherlaubnis 4"),
            };
        }

        /// <summary>
        /// Mixes identity and order fields with temperature test results whose short names overlap.
        /// </summary>
        public static List<DB_Par> Get_EoL_Pars_TempModule()
        {
            // A lookup of "T1" matches both "T1" and "T1CO". Because the match is case-sensitive,
            // "t_1" and "t1CO_Res" stay apart from that key.
            return new List<DB_Par>() {new DB_Par("ID"),
            new DB_Par("Teilenummer"),
            new DB_Par("Serien-Nr"),
            new DB_Par("Bezeichnung"),
            new DB_Par("Bemerkung Prüfung"),
            new DB_Par("Prüfer"),
            new DB_Par("Testdatum"),
            new DB_Par("Test Version"),
            new DB_Par("Test MARSIQ SN"),
            new DB_Par("Test Firmware V1"),
            new DB_Par("Revisionsstand"),
            new DB_Par("Auftragsnummer"),
            new DB_Par("Kunde Direkt"),
            new DB_Par("Endkunde"),
            new DB_Par("Bemerkung Auftrag"),
            new DB_Par("Bemerkung Kunde"),
            new DB_Par("Auftragswert"),
            new DB_Par("Auftragseingang"),
            new DB_Par("Erster bestätigter Termin"),
            new DB_Par("Aktueller Liefertermin"),
            new DB_Par("Kommissionsdatum"),
            new DB_Par("T0"),
            new DB_Par("t_0"),
            new DB_Par("T1"),
            new DB_Par("T1CO"),
            new DB_Par("t_1"),
            new DB_Par("T2"),
            new DB_Par("T2CO"),
            new DB_Par("t_2"),
            new DB_Par("PEL_MAX_STD"),
            new DB_Par("PEL_MIN_STD"),
            new DB_Par("t1CO_Res"),
            new DB_Par("t2CO_Res"),
            new DB_Par("R_20Deg")
            };
        }

        /// <summary>
        /// Returns the Value of the first entry in cfg.DB_Result whose FieldName contains
        /// fieldName, using an ordinal, case-sensitive match. If nothing matches, it returns null.
        /// </summary>
        public static string GetDatabaseVal(TestConfig cfg, string fieldName)
        {
            // A matching entry whose Value was never assigned also yields null, so null alone does
            // not show whether the field exists. Any substring counts: "<K1>" does not hit
            // "<K12>", but "K1" would hit K12 to K17 as well.
            return cfg.DB_Result.Where(s => s.FieldName.Contains(fieldName)).FirstOrDefault()?.Value;
        }
    }

    /// <summary>
    /// Pairs a result field name with its value. Only FieldName is set on construction, and Value
    /// stays null until a caller assigns it.
    /// </summary>
    public class DB_Par
    {
        /// <summary>
        /// Serves as the lookup key that GetDatabaseVal tests by substring.
        /// </summary>
        public string FieldName;
        /// <summary>
        /// Every field, numeric or not, is stored as text.
        /// </summary>
        public string Value;

        public DB_Par(string fieldName )
        {
            this.FieldName = fieldName;
        }
    }

}
