/*
 * Calibrates the temperature module offsets against an attached temperature simulator. Start
 * clears the T1 and T2 offsets and checks that the simulator reads in. If it does not, a modal
 * prompt is shown while WaitUntilSimulatorIn polls the device, and whichever finishes first
 * decides the outcome. Start then takes ReadCount samples checked against the configured limits,
 * averages them and writes the averages back as the new offsets; MARS also averages the upper
 * module and checks the HX average. The wnd field links the prompt to Start, which closes it once
 * polling ends.
 */
using LibENET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lib_IQ_EoL.Test_Cases
{
    public class TC5_TempModule : TC_Base
    {
        TC5_Params pars;
        System.Windows.Window wnd;
        TestConfig cfg;
        /// <summary>
        /// Readings above this count as a connected simulator. An open input reads below -599.99.
        /// </summary>
        const double SimulatorInLim = -10.0;
        public TC5_TempModule(TestConfig config, System.Windows.Controls.RichTextBox log, LibENET.ENET enet, string logFile)
        {
            eNET = enet;
            rtbLog = log;
            pars = config.tc5;
            LogFile = logFile;
            cfg = config;
            testName = "Temperature Modules";
            testNo = "TC5";
        }
        public async Task<int> Start(bool isSkip)
        {
            if (isSkip)
            {
                LogSkipMsg();
                return 0;
            }
            int retVal = 1;

            StartTestLog();

            InternalLogMsg("Resetting the old temperature module parameters..");
            // The offsets are zeroed and a second is allowed to pass before reading, because the
            // new offsets are the plain averages of these readings.
            this.eNET.SetDeviceParameter(eDevPar.TIVA_T1_OFFSET, 0.0);
            this.eNET.SetDeviceParameter(eDevPar.TIVA_T2_OFFSET, 0.0);
            await Task.Delay(1000);

            ReadAllTempData allDAta = eNET.GetAllTempData(cfg.DevType);

            // VTIQ needs only the lower reading above the limit, other types need both. Otherwise
            // the window is shown until the simulator is in.
            if((allDAta.ZH1_fTemp > SimulatorInLim) && (!float.IsNaN(allDAta.ZH1_fTemp)) )
            {
                if ((allDAta.ZH2_fTemp > SimulatorInLim) || (eDevType.VTIQ == cfg.DevType))
                {
                    retVal = 0;

                    InternalLogMsg("Temperature simulator is in, continuing after waiting 3secs...");
                    await Task.Delay(3000);
                }
            }
            if (retVal != 0)
            {
                var cts = new CancellationTokenSource();
                var token = cts.Token;
                // The prompt has to be built on the UI thread. ShowAddTempSimulatorToolbox yields
                // before ShowDialog, so WhenAny is reached while the dialog's nested loop keeps
                // running the polling continuations. If polling finishes first, its result is
                // taken and the window closed. If the operator closes the window first, polling is
                // cancelled and retVal stays 1.
                await Application.Current.Dispatcher.Invoke(async () => // Invoke(async () because that way it works-->
                {
                    Task<int> t1 = WaitUntilSimulatorIn(token);
                    Task t2 = ShowAddTempSimulatorToolbox();

                    await Task.WhenAny(new Task[] { t2, t1 });
                    cts.Cancel();
                    if (t1.IsCompleted)
                    {
                        retVal = t1.Result;
                        if (wnd != null)
                        {
                            wnd.Close();
                        }
                    }
                });
            }

            List<double> listUpperVals = new List<double>();
            List<double> listLowerVals = new List<double>();
            List<double> listLowerHXVals = new List<double>();

            if (retVal == 0)
            {
                // Each sample's lower reading must pass the TempMax/TempMin check, and the first
                // failure stops sampling and fails the test. On MARS a failing upper reading drops
                // the whole sample without failing, so the lower, upper and HX lists stay the same
                // length. On VTIQ the lower reading is always kept, and the HX reading only when
                // it falls within limits widened by 1 on each side.
                for (int i = 0; i < pars.ReadCount; i++)
                {
                    ReadAllTempData tempDAta = eNET.GetAllTempData(cfg.DevType);

                    if (CompareVal(tempDAta.ZH1_fTemp, pars.TempMax, pars.TempMin, "Lower Temp. Module Temperature"))
                    {
                        switch (cfg.DevType)
                        {
                            case eDevType.Unknown:
                                break;
                            case eDevType.MARS: // MIQ has the Upper Temp. measured by BUS
                                if (CompareVal(tempDAta.ZH2_fTemp, pars.TempMaxUpper, pars.TempMinUpper, "Upper Temp. Module Temperature"))
                                {
                                    listUpperVals.Add(tempDAta.ZH2_fTemp);
                                }
                                else
                                    continue;

                                listLowerVals.Add(tempDAta.ZH1_fTemp);
                                listLowerHXVals.Add(tempDAta.WT1_fTemp);
                                await System.Threading.Tasks.Task.Delay(100);
                                break;
                            case eDevType.VTIQ:
                                listLowerVals.Add(tempDAta.ZH1_fTemp);

                                if (CompareVal(tempDAta.WT1_fTemp, pars.TempMax + 1, pars.TempMin - 1, "HX Temperature"))
                                    listLowerHXVals.Add(tempDAta.WT1_fTemp);

                                await System.Threading.Tasks.Task.Delay(100);
                                break;
                        }
                    }
                    else
                    {
                        if (tempDAta.ZH1_fTemp < -599.99)
                        {
                            InternalLogMsg("Open circuit detected ! Are you sure you have connected the Temperature Simulator ?", eLogMsgColor.Error);
                        }
                        retVal = 1;
                        break;
                    }
                }
                // A ReadCount of 0, or every MARS sample being dropped, leaves no values and fails
                // here.
                if (listLowerVals.Count == 0)
                {
                    InternalLogMsg("No valid temperature sample was taken !", eLogMsgColor.Error);
                    retVal = 1;
                }
            }

            if (retVal == 0)
            {
                double avgLowerTemp = listLowerVals.Average();
                InternalLogMsg("Setting Lower temperature module offset: " + avgLowerTemp.ToString("F5"));
                this.eNET.SetDeviceParameter(eDevPar.TIVA_T1_OFFSET, avgLowerTemp);
                switch (cfg.DevType)
                {
                    case eDevType.Unknown:
                        break;
                    case eDevType.MARS: // MIQ has the Upper Temp. measured by BUS
                        double avgUpperTemp = listUpperVals.Average();
                        InternalLogMsg("Setting Upper temperature module offset: " + avgUpperTemp.ToString("F5"));
                        this.eNET.SetDeviceParameter(eDevPar.TIVA_T2_OFFSET, avgUpperTemp);

                        // MARS fails when the HX average is outside the limits 150.0 and 1 passed
                        // to CompareVal. The offsets have already been written by then.
                        double HXtempAvg = listLowerHXVals.Average();
                        InternalLogMsg("Average HX Temp Value: " + HXtempAvg.ToString("F1"));
                        if (!CompareVal(HXtempAvg, 150.0, 1, "HX Temp. Module Temperature"))
                        {
                            retVal = 1;
                        }
                        break;
                    case eDevType.VTIQ:
                        break;
                }
            }

            // Identical samples are rejected: three readings of 25.1 give a spread of 0, which is
            // below 0.00001, so the test fails. The retVal check comes first, so Max and Min run
            // only on a non-empty list.
            if ( (retVal == 0) && ( (listLowerVals.Max() - listLowerVals.Min()) < 0.00001) )
            {
                retVal = 1;
                InternalLogMsg("Alle Messwerte sind gleich. Das kann nicht sein, der Temperatur musste ein wenig schwanken !", eLogMsgColor.Error);
                InternalLogMsg("Es ist möglich dass der Temperatur ist nicht richtig gelesen !", eLogMsgColor.Error);

            }

            EndTestLog(retVal);
            return retVal;
        }

        /// <summary>
        /// Polls every 500 ms for 1000*120/500 = 240 rounds, about two minutes. It returns 0 as
        /// soon as both the lower and upper readings exceed SimulatorInLim and are numbers. Unlike
        /// the first check in Start, this needs the upper reading on every device type.
        /// Cancellation is seen only at the top of a round, and the hint is logged once, on the
        /// second round.
        /// </summary>
        async Task<int> WaitUntilSimulatorIn(System.Threading.CancellationToken token)
        {
            int retVal = 1;

            int TotalWaitTime = 120; // In Seconds
            int QueryWaitTime = 500; // In ms
            for (int i = 0; i < ((1000 * TotalWaitTime) / QueryWaitTime); i++)
            {
                if (token.IsCancellationRequested)
                    return retVal;

                await Task.Delay(QueryWaitTime);

                BR_Data brData = eNET.GetBrData(cfg.DevType);

                if ((brData.fTemp > SimulatorInLim) && (!float.IsNaN(brData.fTemp) && 
                    (brData.fUpperTemp > SimulatorInLim) && (!float.IsNaN(brData.fUpperTemp)) ) )
                {
                    retVal = 0;

                    InternalLogMsg("Temperature simulator is in, continuing ...");
                    await Task.Delay(100);
                    string TempDevType = eNET.GetTempDevType();
                    InternalLogMsg("Temp Device Type = " + TempDevType);

                    await Task.Delay(1000);

                    break;
                }


                if (i == 1)
                {
                    InternalLogMsg("First you need to connect the temperature simulator !", eLogMsgColor.Error);
                }
            }
            return retVal;
        }
        //window to show when wait for temperature module
        private async Task<int> ShowAddTempSimulatorToolbox()
        {
            // Yields first so the caller gets the task back before ShowDialog blocks. The return
            // value is always 1; only the task's completion matters.
            await Task.Delay(1);
            int retVal = 1;

            wnd = new Window();
            wnd.Height = 150;
            wnd.Width = 600;

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Vertical;
            sp.HorizontalAlignment = HorizontalAlignment.Stretch;
            sp.VerticalAlignment = VerticalAlignment.Stretch;
            string strLabel = "Bitte schließen Sie die Temperatursimulator !" + Environment.NewLine;
            if (cfg.DevType == eDevType.MARS)
            {
                strLabel += "Beide untere und obere Verbindung !" + Environment.NewLine;
            }
            strLabel += "Test wird automatisch weitergehen.";
            Label lb = new Label()
            {
                Content = strLabel,
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
            };
            sp.Children.Add(lb);

            wnd.Title = "Temperatursimulator";
            wnd.Content = sp;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wnd.ShowDialog();
           
            return retVal;
        }
    }
}
