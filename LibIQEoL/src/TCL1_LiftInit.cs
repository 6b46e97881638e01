/*
 * Runs the lift initialisation test step, which stops the motor, lowers the hub magnet and waits
 * for a measuring geometry and a temperature element to be detected while an insert prompt is
 * shown. It then checks that the starting temperature lies in range and that temperature control
 * can heat 3 degrees above it and then cool back down. Two pollers share one cancellation token
 * with the prompt window from TC10_RecognizeGeometry, and the heating and cooling steps run only
 * if every earlier step passed.
 */
using LibENET;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lib_IQ_EoL
{
    public class TCL1_LiftInit : TC_Base
    {
        TestConfig cfg;
        public TCL1_LiftInit(TestConfig config, RichTextBox log, ENET enet, string logFile)
        {
            this.cfg = config;
            this.eNET = enet;
            this.rtbLog = log;
            this.LogFile = logFile;
            this.testName = "Lift Config";
            this.testNo = "TCL_1";
        }

        /// <summary>
        /// Returns 0 on pass or skip and 1 on failure; temperature control is stopped at the end
        /// whatever the outcome.
        /// </summary>
        public async Task<int> Start(bool isSkip)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }

            int retVal = 1;

            StartTestLog();

            // Stop Motor and Move Hub Magnet to bottom
            eNET.StopMotor();
            await Task.Delay(250);
            // The motor is stopped and the hub magnet lowered first, each followed by a 250 ms
            // pause, before the operator is asked to insert parts.
            eNET.MoveHubMagnet(HubMagnetPos.Down);
            await Task.Delay(250);

            // We are waiting for sensor identiifcation while showing the insert geometry window
            //----------------------------------------------------------------------------------------------------------------
            // We display the question (ShowInsertToolBox)
            // and then we wait for the response (QuerySensorStatus)
            CancellationTokenSource cts = new CancellationTokenSource();
            // One token serves both pollers, so a single Cancel stops whichever of them is still
            // polling.
            CancellationToken token = cts.Token;
            // The async lambda makes Invoke return a Task, which is awaited, so the detection
            // phase finishes before the temperature checks start.
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                Task<int> t2 = QuerySensorStatus(token);
                Task<int> t3 = QueryTempElement(token);

                // t1 is taken to complete when the prompt window closes, which happens when the
                // operator closes it or the geometry is detected.
                Task t1 = TC10_RecognizeGeometry.ShowInsertToolBox("Messgeometrie und Temp. Element Einsetzen", "Bitte eine Platte Temperierelement einsetzen. z.B. TM-PE-P" + Environment.NewLine + "Bitte eine Platte Messgeometrie einsetzen. z.B. P60.", "", 120);

                // The first wait ends on window close or geometry found, and the second on window
                // close or temperature element found.
                await Task.WhenAny(new Task[] { t1, t2 });
                await Task.WhenAny(new Task[] { t1, t3 });
                cts.Cancel();


                // The pollers are checked right after Cancel, so only ones that had already found
                // their part count as completed, and retVal stays 1 unless both parts were
                // detected.
                if (t2.IsCompleted && t3.IsCompleted)
                {
                    retVal = t2.Result;
                    if (TC10_RecognizeGeometry.wnd != null) TC10_RecognizeGeometry.wnd.Close();
                }

                return;
            });

            // Initial Temp. Control test
            BR_Data b = eNET.GetBrData(cfg.DevType);
            float StartTemp = b.fTemp;

            // The logged tolerance is 16 to 35 degrees; a reading outside it forces retVal to 1.
            if(CompareVal(StartTemp, 35, 16, "Lower Temp. Module Temperature", "F3",true))
            {
                InternalLogMsg("Gemessene temperature ist in Ordnung.");
            }   
            else
            {
                InternalLogMsg("Gemessene Temperatur ist außer Toleranz. Tolerant:" +  16.ToString() + " bis " +  35.ToString() + " Grad",eLogMsgColor.Error);
                retVal = 1;
            }

            
            // For example, a start of 25.0 gives a heating target of 28.0, after which the test
            // cools back to 25.0, each step allowed 60 s.
            float TargetTemp = StartTemp + 3.0f; float maxWaitSec = 60;

            // Each step runs only if everything before it passed, so a detection or range failure
            // skips both heating and cooling.
            if (retVal == 0) retVal = await SetTargetTempAndWait(TargetTemp, maxWaitSec, true);
            if (retVal == 0) retVal = await SetTargetTempAndWait(StartTemp, maxWaitSec, false);

            // stop Temp. Control
            eNET.StopTemperatureControl();

            EndTestLog(retVal);
            return retVal;
        }

        /// <summary>
        /// Sets the temperature setpoint, starts control and polls every 5 s until the target is
        /// reached. Heating needs fTemp &gt; target − 0.05 and cooling needs fTemp &lt; target +
        /// 0.05; the method returns 0 on success or 1 on timeout.
        /// </summary>
        async Task<int> SetTargetTempAndWait(float TargetTemp, float WaitTimeSeconds, bool isHeating)
        {
            int retVal = 1;

            int TempReadSteps = 5;
            // For 60 s this is 60 / 5 = 12 readings; the first one comes after 5 s.
            int MaxWaitCnt = (int)(WaitTimeSeconds / TempReadSteps);

            InternalLogMsg("Setting Temperature Control to " + TargetTemp.ToString() + " Celcius");
            eNET.SetTemperature(TargetTemp);
            eNET.StartTemperatureControl();

            for (int TempCheckCnt = 0; TempCheckCnt < MaxWaitCnt; ++TempCheckCnt)
            {
                await Task.Delay(TempReadSteps * 1000);

                float fTemp = eNET.GetBrData(cfg.DevType).fTemp; InternalLogMsg("Temperature: " + fTemp.ToString("F2"));
                if (isHeating)
                {
                    // For a target of 28.0, any reading above 27.95 counts as reached.
                    if (fTemp > (TargetTemp - 0.05f)) // tolerance 0.05
                    {
                        InternalLogMsg("Target Temperature reached, continueing.");
                        retVal = 0;
                        break;
                    }
                }
                else
                {
                    if (fTemp < (TargetTemp + 0.05f))
                    {
                        InternalLogMsg("Target Temperature reached, continueing.");
                        retVal = 0;
                        break;
                    }
                }
            }

            if (retVal == 1) InternalLogMsg("Target Temperature could not be reached within given time, probably temperature control is not working !", eLogMsgColor.Error);

            return retVal;
        }

        /// <summary>
        /// Polls the sensor until it reports nTyp 1 (geometry) or the token is cancelled; unlike
        /// the oil-setup poller it accepts any geometry name.
        /// </summary>
        private async Task<int> QuerySensorStatus(CancellationToken tkn)
        {
            int retVal = 1;

            int QueryWaitTime = 200;
            int WaitCnt = (int)((10000.0 * 1000000) / QueryWaitTime);

            string preGeoName = "";

            await Task.Delay(500);

            for (int i = 0; i < WaitCnt; ++i)
            {
                // Make a bip noise
                if (i % 20 == 0) System.Media.SystemSounds.Beep.Play();

                if (tkn.IsCancellationRequested) break;

                SensData s = eNET.GetSensData(eDevType.MARS);
                // The name and serial are logged only as information; acceptance rests on the type
                // code alone.
                if (s.nTyp == 1)//Type 1 = Geometry
                {

                    InternalLogMsg("Inserted Measuring Geometry Name:" + s.szName);
                    InternalLogMsg("Measuring Geometry tool detected with serial no:" + s.szSerNum);

                    await Task.Delay(100);

                    retVal = 0;
                    break;
                }
                else
                {
                    // A non-geometry reading is logged only when its name differs from the
                    // previous one.
                    if (s.szName != preGeoName)
                    {
                        InternalLogMsg("Inserted Measuring Geometry Name:" + s.szName);
                        InternalLogMsg("Inserted Measuring Geometry Serial No:" + s.szSerNum);
                        preGeoName = s.szName;
                    }
                }

                await Task.Delay(QueryWaitTime);
            }

            return retVal;
        }

        /// <summary>
        /// Polls the temperature-module type string until it contains "K2TP" or "K2TE" and returns
        /// 0, or returns 1 once cancelled.
        /// </summary>
        private async Task<int> QueryTempElement(CancellationToken tkn)
        {
            int retVal = 1;

            int QueryWaitTime = 200;
            int WaitCnt = (int)((10000.0 * 1000000) / QueryWaitTime);

            await Task.Delay(500);

            for (int i = 0; i < WaitCnt; ++i)
            {
                if (tkn.IsCancellationRequested) break;

                string sTempType = eNET.GetTempDevType();//TP:K2TP-P35-12

                if (sTempType.Contains("K2TP") || sTempType.Contains("K2TE"))
                {

                    InternalLogMsg("Temperatur Module Name:" + sTempType);

                    await Task.Delay(100);

                    retVal = 0;
                    break;
                }
                await Task.Delay(QueryWaitTime);
            }

            return retVal;
        }
    }
}
