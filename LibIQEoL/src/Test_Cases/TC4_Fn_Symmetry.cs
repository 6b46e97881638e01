/*
 * Runs the Fn symmetry step of the end-of-line test. It first requires that no measurement
 * geometry is in the device, showing a topmost dialog while polling until it is gone. It then
 * writes the standard Fn gain, resets Fn up to three times, waits for the moving average to settle
 * near zero and checks the averaged raw value against configured limits. The result is 0 on pass
 * or skip and 1 on failure.
 */
using LibENET;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Lib_IQ_EoL.Test_Cases
{
	// C4 test
	public class TC4_Fn_Symmetry : TC_Base
	{

		TC4_Params pars;
		/// <summary>
		/// Set by ShowRemoveToolBox so RemoveMeasGeo can close the dialog once polling sees the
		/// geometry removed.
		/// </summary>
		Window wnd;
		TestConfig cfg;

		public TC4_Fn_Symmetry ( TestConfig config, RichTextBox log, ENET enet, string logFile )
		{
			this.eNET = enet;
			this.rtbLog = log;
			this.pars = config.tc4;
			this.LogFile = logFile;
			cfg = config;

			this.testName = "Fn Symmetry";
			this.testNo = "TC4";
		}

		public async Task<int> Start ( bool isSkip )
		{
			if (isSkip)
			{
				LogSkipMsg();
				return 0;
			}

			StartTestLog();
			string strSensLimits;
			int retVal = 0;

			// Removing geo
			retVal = await RemoveMeasGeo();

			// The gain is written only if geometry removal succeeded; otherwise retVal stays 1 and
			// the reset loop below is skipped too.
			if (retVal == 0)
			{
				double fnGain = eNET.GetFnGain();
				InternalLogMsg("Fn Gain Before Calibration: " + fnGain.ToString("e5"));
				InternalLogMsg("Writing standard Fn Gain Before Calibration: " + cfg.tc12.FnStandardGain.ToString("e5"));
				eNET.SetFnGain(cfg.tc12.FnStandardGain);
			}

			await Task.Delay(250);

			if (retVal == 0)
			{
				// On a pass the loop breaks; otherwise retVal keeps the last attempt's result,
				// e.g. settling failing on the third try returns 1.
				for (int i = 0; i < 3; i++)
				{
					InternalLogMsg("Resetting FN to 0...");
					this.eNET.ResetFN();
					await Task.Delay(500);

					await Task.Delay(100);
					// Allows at most 20 polls of 100 ms, about 2 s, for |Fn| to drop below 0.005
					// N.
					retVal = await WaitUntilFnIsNull();
					
					if (retVal == 0)
					{
						retVal = await EvaluateFn();

						if (retVal == 0)
							break;
						else
						{
							InternalLogMsg("Fn reset was not OK, retrying in, round " + (i+2).ToString());
						}

					}
					
				}
				
			}
			
			// Read and logged whether the test passed or failed.
			strSensLimits = eNET.ReadFnSensorLimits();
			InternalLogMsg("Fn Sensor Limits: " + strSensLimits);
			
			EndTestLog(retVal);
			return retVal;

		}

		private async Task<int> EvaluateFn ()
		{
			int retVal = 0;
			double fnRaw = 0;
			List<double> listFnRaw = new List<double>();
		
			// Eight samples 100 ms apart, about 0.8 s; the average is stored in pars before being
			// compared.
			for (int i = 0; i < 8; i++)
			{
				fnRaw = this.eNET.GetFnRaw();
				listFnRaw.Add(fnRaw);
				await Task.Delay(100);
			}
			this.pars.MeasuredFnRaw = listFnRaw.Average();

			if (this.CompareVal(this.pars.MeasuredFnRaw, this.pars.FnRawMax, this.pars.FnRawMin, "Fn Raw", "F3"))
			{
				await Task.Delay(100);
			}
			else
				retVal = 1;

			return retVal;

		}


		private async Task<int> WaitUntilFnIsNull()
		{
			int retVal = 1;
			double fn = 0.0;

			for (int i = 0; i < 20; i++)
			{
				await Task.Delay(100);
				fn = eNET.GetFnMovAve();

				if ( Math.Abs(fn) < 0.005)
				{
					InternalLogMsg("Measured FN:" + fn.ToString() + " N");
					retVal = 0;
					break;
				}
			}

			if (retVal != 0)
				InternalLogMsg("Measured FN:" + fn.ToString() + " N");

			return retVal;
		}

		public async Task<int> RemoveMeasGeo ( int TotalWaitTime = 120 )
		{
			int retVal = 1;

			// If there is no geo
			if (this.eNET.GetSensData(cfg.DevType).szName == "")
			{
				retVal = 0;
			}
			else
			{
				CancellationTokenSource cts = new CancellationTokenSource();
				var token = cts.Token;

				// The dialog is a WPF window, so this runs on the UI dispatcher. Whichever
				// finishes first wins: the polling or the user closing the dialog. If only the
				// dialog finished, retVal stays 1.
				await Application.Current.Dispatcher.Invoke(async () =>
				{

					Task<int> t2 = WaitUntilGeoIsRemoved(token, TotalWaitTime);

					var t1 = ShowRemoveToolBox();

					await Task.WhenAny(t1, t2);

					cts.Cancel();
					
					// if geo is removed
					if (t2.IsCompleted)
					{
						retVal = t2.Result;

						if (wnd != null)
							wnd.Close();
					}
				});
			}

			return retVal;
		}

		private async Task<int> WaitUntilGeoIsRemoved ( CancellationToken token, int TotalWaitTime )
		{
			int retVal = 1;
			int QueryWaitTime = 250;

			// With the default 120 s and 250 ms per query this is 1000 × 120 / 250 = 480 polls.
			for (int i = 0; i < 1000 * TotalWaitTime / QueryWaitTime; i++ )
			{
				if (token.IsCancellationRequested)
				{
					return retVal;
				}

				await Task.Delay(QueryWaitTime);
				
				if (this.eNET.GetSensData(cfg.DevType).szName == "")
				{
					retVal = 0;
					InternalLogMsg("No measurement geometry detected, continuing ...");
					await Task.Delay(100);
					break;
				}
				else
				{
					// Logged once, on the second poll, rather than on every query.
					if (i == 1)
						InternalLogMsg("There is a measurement geometry inside the device, you have to remove it !", eLogMsgColor.Warning);
				}
					
			}

			return retVal;
		}

		private async Task<int> ShowRemoveToolBox ()
		{
			// Yields so the caller gets a pending task before ShowDialog blocks. The dialog's
			// nested message loop keeps running the polling continuations, and wnd.Close from
			// RemoveMeasGeo ends it.
			await Task.Delay(1);
			int retVal = 1;

			wnd = new Window();
			wnd.Height = 150;
			wnd.Width = 600;
			wnd.Topmost = true;

			StackPanel spanel = new StackPanel();
			spanel.Orientation = Orientation.Vertical;
			spanel.HorizontalAlignment = HorizontalAlignment.Stretch;
			spanel.VerticalAlignment = VerticalAlignment.Stretch;

			Label Label1 = new Label()
			{
				Content = "Bitte entfernen Sie die Messgeometrie !" + Environment.NewLine + "Test wird automatisch weitergehen.",
				FontSize = 20,
				FontWeight = System.Windows.FontWeights.Bold,
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalContentAlignment = HorizontalAlignment.Center,
				VerticalContentAlignment = VerticalAlignment.Center,
			};
			spanel.Children.Add(Label1);
			
			wnd.Title = "Remove Calibration Tool";
			wnd.Content = spanel;
			wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			// Returns only when the window closes, by the user or by RemoveMeasGeo; the result is
			// 1 either way.
			wnd.ShowDialog();

			return retVal;
		}
	}
}
