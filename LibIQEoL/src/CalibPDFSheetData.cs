/*
 * Collects the values printed on a calibration sheet. The constructor copies the firmware
 * versions, the test start time and the reference standard's last calibration date from a
 * TestConfig. It projects the tc15 error entries into two parallel lists and reads an installed
 * software version from the registry. Fields the constructor does not assign keep their initial
 * values unless a caller sets them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
 

namespace Lib_IQ_EoL
{
    public class CalibPDFSheetData
    {
        /// <summary>
        /// Company, User, Device, S_No and RefStd are never assigned by the constructor, so these
        /// initializers are what the sheet shows unless a caller overwrites the public fields.
        /// </summary>
        public string Company = "JallaVik (Karlsruhe) GmbH Part of Thermo Fisher Scientific";
        public string User = "Thermo Fisher Scientific";
        public string CalibDate = "19.09.2019 / 13:43:34 Uhr ";
        public string Device = "#N/A";
        public string S_No = "719000058003";
        public string RefStd = "SN-007";

        public string FirmwareVer1 = "01.01.006";
        public string FirmwareVer2 = "01.02.006";
        public string FirmwareVer3 = "01.03.006";
        public string RheoWinVer = "";
        public string LastCalibRefStand = "";

        /// <summary>
        /// Both lists are projected from the same ListErrors sequence in the same order, so index i
        /// of listPercErrors and index i of listTorques describe the same entry.
        /// </summary>
        public List<double> listPercErrors = new List<double>();
        public List<double> listTorques = new List<double>();

        public CalibPDFSheetData(TestConfig cfg)
        {
            this.FirmwareVer1 = cfg.tc1.Vers_FW1;
            this.FirmwareVer2 = cfg.tc1.Vers_FW2;
            this.FirmwareVer3 = cfg.tc1.Vers_FW3;

            this.listPercErrors = cfg.tc15.ListErrors.Select(s => s.PercentErr).ToList();
            this.listTorques = cfg.tc15.ListErrors.Select(s => s.IdealTorque).ToList();

            // The invariant culture keeps the '/' and ':' separators literal instead of taking the
            // machine's date and time separators, and HH gives a 24-hour clock.
            this.CalibDate = cfg.TestStartTime.ToString("dd.MM.yyyy / HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " Uhr";
            this.LastCalibRefStand = cfg.tc10.LastCalibDate;

            this.RheoWinVer = ReadRheowinVersion();
        }

        /// <summary>
        /// Joins the CurrentVersion and Build Number values of the key with no separator, so values
        /// "A" and "B" give "AB". A missing key or value contributes nothing. Any exception is
        /// written to the console and the text gathered so far is returned.
        /// </summary>
        public static string ReadRheowinVersion()
        {
            string sVersion = "";

            try
            {
                //HKEY_USERS\.DEFAULT\Software\Thermo\RheoWin\
                using (RegistryKey rkThermoRheowin = Registry.Users.OpenSubKey(@".DEFAULT\Software\Thermo\RheoWin"))
                {
                    if (rkThermoRheowin != null)
                    {
                        object oCurVers = rkThermoRheowin.GetValue("CurrentVersion");
                        if (oCurVers != null)
                            sVersion = oCurVers as string;

                        object oBuDa = rkThermoRheowin.GetValue("Build Number");
                        if (oBuDa != null)
                            sVersion += oBuDa as string;
                    }
                }
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return sVersion;
        }


    }
}
