/*
 * Supplies default device parameter tables for ball-bearing and air-bearing devices, and pushes
 * default settings to a device over ENET. Both list builders create their device-specific entries
 * and then pass the list through AddSameParams, which appends the entries they share. The two
 * async update methods choose values by device type and bearing type. They then write the last
 * date, the interval and the next date, and reset the magnet position, with delays between device
 * commands.
 */
using LibENET;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lib_IQ_EoL
{
    public static class DefaultDeviceParams
    {
        /// <summary>
        /// Ball-bearing defaults: ten entries for indexes 1 to 11 (index 4 is absent) plus the
        /// fourteen shared entries, 24 in all. Each call builds a new list.
        /// </summary>
        public static List<DeviceParam> GetDefaultParamsForBall()
        {
            return AddSameParams(new List<DeviceParam>()
            {
                //Default Werte für Zubehör
                new DeviceParam(){ index = 1 , val = 0.0301f},
                new DeviceParam(){ index = 2 , val = 0f},
                new DeviceParam(){ index = 3 , val = 0f},
                new DeviceParam(){ index = 5 , val = 3.25E-05f},
                new DeviceParam(){ index = 6 , val = 210f},
                new DeviceParam(){ index = 7 , val = 0.125f},
                new DeviceParam(){ index = 8 , val = 0.02f},
                new DeviceParam(){ index = 9 , val = 0.0002f},
                new DeviceParam(){ index = 10 , val = 4.4194174f},
                new DeviceParam(){ index = 11, val = 2.0f},
            });
        }

        /// <summary>
        /// Air-bearing defaults use the same indexes as the ball list, with different values at 1,
        /// 2, 5, 7, 8 and 9. Indexes 1, 2, 5 and 7 carry the numbers that UpdateDefaultParameters
        /// writes to PWM_Km, Analog_Km, J_MOTOR and TORQUE_MAX for a MARS air device.
        /// </summary>
        public static List<DeviceParam> GetDefaultParamsForAir()
        {
            return AddSameParams(new List<DeviceParam>()
            {
                //Default Werte für Zubehör
                new DeviceParam(){ index = 1 , val = 0.04f},
                new DeviceParam(){ index = 2 , val = 0.00185f},
                new DeviceParam(){ index = 3 , val = 0f},
                new DeviceParam(){ index = 5 , val = 4.5E-05f},
                new DeviceParam(){ index = 6 , val = 210f},
                new DeviceParam(){ index = 7 , val = 0.15f},
                new DeviceParam(){ index = 8 , val = 0.0029f},
                new DeviceParam(){ index = 9 , val = 7.5E-06f},
                new DeviceParam(){ index = 10 , val = 4.4194174f},
                new DeviceParam(){ index = 11, val = 2.0f},
            });
        }

        /// <summary>
        /// Appends to the list it is given and returns that same instance, so the caller's list is
        /// changed in place. A second call on the same list would add every index again.
        /// </summary>
        private static List<DeviceParam> AddSameParams(List<DeviceParam> listParams)
        {
            listParams.Add(new DeviceParam() { index = 15, val = 0.00019073486f });
            listParams.Add(new DeviceParam() { index = 16, val = 0.00019073486f });
            listParams.Add(new DeviceParam() { index = 17, val = 0.00019073486f });
            listParams.Add(new DeviceParam() { index = 43, val = 0f });
            listParams.Add(new DeviceParam() { index = 47, val = 0f });
            listParams.Add(new DeviceParam() { index = 48, val = 2f });
            listParams.Add(new DeviceParam() { index = 49, val = 1f });
            listParams.Add(new DeviceParam() { index = 50, val = 0.3f });
            listParams.Add(new DeviceParam() { index = 51, val = 0.028f });
            listParams.Add(new DeviceParam() { index = 52, val = 0.000001f });
            listParams.Add(new DeviceParam() { index = 53, val = 0f });
            listParams.Add(new DeviceParam() { index = 54, val = 0f });
            listParams.Add(new DeviceParam() { index = 56, val = 10f });
            listParams.Add(new DeviceParam() { index = 57, val = 0f });

            return listParams;
        }

        /// <summary>
        /// Short variant: for MARS it writes only PWM_Km and Analog_Km, chosen by bearing type, and
        /// for VTIQ it writes fixed values. Any other device type gets no parameter writes but
        /// still gets the date, interval and magnet steps. Always returns 0.
        /// </summary>
        public static async Task<int> UpdateDefaultParametersSERVICE(LibENET.ENET eNET, bool isAirDevice, eDevType devType)
        {
            //Ändere für Luftlagerung!
            if (devType == eDevType.MARS)
            {
                if (isAirDevice) //Air Bearing Device
                {
                    eNET.SetDeviceParameter(eDevPar.PWM_Km, 0.04);
                    eNET.SetDeviceParameter(eDevPar.Analog_Km, 0.00185);
                }
                else //Ball Bearing Device
                {
                    eNET.SetDeviceParameter(eDevPar.PWM_Km, 0.0301);
                    eNET.SetDeviceParameter(eDevPar.Analog_Km, 0);
                }
            }
            else if (eDevType.VTIQ == devType)
            {
                eNET.SetDeviceParameter(eDevPar.PWM_Km, 0.032);
                eNET.SetDeviceParameter(eDevPar.Analog_Km, 0);
            }


            // The branch writes have no gaps between them; this pause and the later 100 ms pauses
            // separate the remaining commands.
            await Task.Delay(50);

            // The last date is now and the next date is now plus the same 365 days passed as the
            // interval, so the two dates are one interval apart.
            eNET.SetLastWartungAndKalibDate(DateTime.Now);
            await Task.Delay(100);
            eNET.SetIntervalMainteance(365);
            await Task.Delay(100);
            eNET.SetNextWartungAndKalibDate(DateTime.Now.AddDays(365));
            await Task.Delay(100);

            //Default Parameter für Wellnullage     
            eNET.ResetMagnetPosition(); await Task.Delay(100);

            return 0;
        }

        /// <summary>
        /// Full default write. MARS sets bearing-dependent values and then a common block, while
        /// VTIQ sets a common block first and then bearing-dependent values. Raw integer indexes
        /// are mixed with eDevPar names. Other device types go straight to the date and magnet
        /// steps, and the method always returns 0.
        /// </summary>
        public static async Task<int> UpdateDefaultParameters(LibENET.ENET eNET, bool isAirDevice, eDevType devType)
        {
            //Ändere für Luftlagerung!
            if (devType == eDevType.MARS)
            {
                if (isAirDevice) //Air Bearing Device
                {
                    eNET.SetDeviceParameter(eDevPar.PWM_Km, 0.04);
                    eNET.SetDeviceParameter(eDevPar.Analog_Km, 0.00185);
                    // 4.5000000682193786E-05 is the float 4.5E-05f widened to double, the same
                    // value as index 5 in the air list.
                    eNET.SetDeviceParameter(eDevPar.J_MOTOR, 4.5000000682193786E-05);
                    eNET.SetDeviceParameter(eDevPar.TORQUE_MAX, 0.15);
                    // Index 43 is 1 for air and 0 for ball here, while both default lists carry 0
                    // at index 43.
                    eNET.SetDeviceParameter(43, 1);
                }
                else //Ball Bearing Device
                {
                    eNET.SetDeviceParameter(eDevPar.PWM_Km, 0.0301);
                    eNET.SetDeviceParameter(eDevPar.Analog_Km, 0);
                    // Likewise the double of 3.25E-05f, the value at index 5 in the ball list.
                    eNET.SetDeviceParameter(eDevPar.J_MOTOR, 3.2500000088475645E-05);
                    eNET.SetDeviceParameter(eDevPar.TORQUE_MAX, 0.125);
                    eNET.SetDeviceParameter(43, 0);
                }

                // These writes are common to both MARS bearing types.
                eNET.SetDeviceParameter(eDevPar.OMEGA_MAX, 215);
                eNET.SetDeviceParameter(32, 1);
                eNET.SetDeviceParameter(eDevPar.TIVA_T1_OFFSET, 0);
                eNET.SetDeviceParameter(eDevPar.TIVA_T2_OFFSET, 0);
                eNET.SetDeviceParameter(47, 1);
                eNET.SetDeviceParameter(48, 2);
                eNET.SetDeviceParameter(49, 0);
                eNET.SetDeviceParameter(57, 0);
                eNET.SetDeviceParameter(50, 0);
                eNET.SetDeviceParameter(eDevPar.TIVA_LiftOffset, 0);
            }
            else if (eDevType.VTIQ == devType)
            {
                eNET.SetDeviceParameter(eDevPar.PWM_Km, 0.032);
                eNET.SetDeviceParameter(eDevPar.Analog_Km, 0);
                eNET.SetDeviceParameter(eDevPar.RAWDATA, 4);
                // 157.07000732421875 is the float 157.07f widened to double.
                eNET.SetDeviceParameter(eDevPar.OMEGA_MAX, 157.07000732421875);
                eNET.SetDeviceParameter(eDevPar.TORQUE_MAX, 0.1);
                eNET.SetDeviceParameter(59, 2);
                eNET.SetDeviceParameter(47, 1);
                eNET.SetDeviceParameter(49, 0);
                eNET.SetDeviceParameter(21, 0.003);
                eNET.SetDeviceParameter(22, 1.5E-05);
                eNET.SetDeviceParameter(40, 1); //Jobgenerator
                eNET.SetDeviceParameter(24, 1E-07);
                eNET.SetDeviceParameter(25, 1);
                eNET.SetDeviceParameter(26, 4.624E-05);
                eNET.SetDeviceParameter(27, 1E-05);
                eNET.SetDeviceParameter(28, 1E-11);
                eNET.SetDeviceParameter(29, 1E-08);
                // Only J_MOTOR, 51 and 53 differ between air and ball here. Indexes 50, 52 and 54
                // get the same values in both branches.
                if (isAirDevice)
                {
                    eNET.SetDeviceParameter(eDevPar.J_MOTOR, 4.640000042854808E-05);
                    eNET.SetDeviceParameter(50, 0.000001);
                    eNET.SetDeviceParameter(51, 3.5);
                    eNET.SetDeviceParameter(52, 0.01);
                    eNET.SetDeviceParameter(53, 0.000001);
                    eNET.SetDeviceParameter(54, 0.001);
                }
                else
                {
                    eNET.SetDeviceParameter(eDevPar.J_MOTOR, 3.51999988197349E-05);
                    eNET.SetDeviceParameter(50, 0.000001);
                    eNET.SetDeviceParameter(51, 10.37);
                    eNET.SetDeviceParameter(52, 0.01);
                    eNET.SetDeviceParameter(53, 0.000002);
                    eNET.SetDeviceParameter(54, 0.001);
                }
            }


            await Task.Delay(50);

            eNET.SetLastWartungAndKalibDate(DateTime.Now);
            await Task.Delay(100);
            eNET.SetIntervalMainteance(365);
            await Task.Delay(100);
            eNET.SetNextWartungAndKalibDate(DateTime.Now.AddDays(365));
            await Task.Delay(100);

            //Default Parameter für Wellnullage     
            eNET.ResetMagnetPosition(); await Task.Delay(100);

            return 0;
        }
    }


    /// <summary>
    /// Index/value pair. The builders above never set name, so it stays null in their entries.
    /// </summary>
    public class DeviceParam
    {
        public float val { get; set; }
        public int index { get; set; }
        public string name { get; set; }
    }
}
