using LibENET;
using MathNet.Numerics.LinearRegression;
using System.Windows.Controls;
using System.Windows;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Xml.Linq;

namespace Lib_IQ_EoL
{
	public enum LiftPosition { LiftDown, LiftUp, LiftInit };

	// axis of the X-Y-plots)
	public enum eAxis { Left, Right, Bottom };
	// linear regression result
	public struct LinReg
	{
		/// <summary>
		/// Struct, so an assigned copy is independent and an unset instance reads all zeros.
		/// </summary>
		public double rSquared;
		public double offset;
		public double slope;
		public double maxErr;
		public double MaxHys;
	}

	// error point for measurements
	public struct ErrPoint
	{
		public double PercentErr;
		public double IdealTorque;
	}

	// color of log message
	public enum eLogMsgColor
	{
		/// <summary>
		/// Black is value 0, so an unset color reads Black.
		/// </summary>
		Black,
		White,
		TestPass,
		Event,
		Indigo,
		Warning,
		Error
	}
}
