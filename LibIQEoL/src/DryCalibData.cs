/*
 * Turns table rows of a dry calibration run into DryCalibData points and groups them into a
 * forward and a reverse ramp. DryCalibPair selects two consecutive element numbers, trims points
 * from both ends according to the device type, and computes each point's acceleration by a central
 * difference. GetRange makes a shallow copy, so the trimmed lists share point objects with the
 * unfiltered lists and also carry the accelerations computed on those.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lib_IQ_EoL
{
    public class DryCalibData
    {
        public int EleNo;

        public int PointNo;

        public double Time;

        public double Torque;

        public double Omega;

        public double Acceleration;

        public DryCalibData()
        {

        }



        /// <summary>
        /// An empty cell in any of the first four columns leaves the point at its zero defaults;
        /// DBNull also counts, since its ToString is empty. Column 0 holds "element-point", so
        /// "3-17" gives EleNo 3 and PointNo 17. Text without exactly one '-' leaves both at zero
        /// but still parses the other columns.
        /// </summary>
        public DryCalibData(DataRow dr)
        {
            for (int i = 0; i < 4; i++)
            {
                if (dr[i].ToString() == "")
                    return;
            }

            string[] EleSplits = ((string)dr[0]).Split('-');
            if (EleSplits.Length == 2)
            {
                this.EleNo = int.Parse(EleSplits[0]);
                this.PointNo = int.Parse(EleSplits[1]);
            }

            this.Time = TC_Base.ParseString((string)dr[1]);
            this.Torque = TC_Base.ParseString((string)dr[2]);
            this.Omega = TC_Base.ParseString((string)dr[3]);
        }
    }

    public class DryCalibPair
    {
        public List<DryCalibData> Forward;
        public List<DryCalibData> Reverse;
        public List<DryCalibData> ForwardUnfilt;
        public List<DryCalibData> ReverseUnfilt;
        private TC15_Params pars;

        public DryCalibPair()
        {

        }
        /// <summary>
        /// Evaluate measurements, split to pair and trimm Ramps
        /// </summary>
        /// <param name="listData">Measurement Data List</param>
        /// <param name="EleSt">First element ID</param>
        public DryCalibPair(List<DryCalibData> listData, int EleSt, TC15_Params parIn, bool isAirDevice)
        {
            // With EleSt 5, rows numbered 5-x form the forward ramp and rows numbered 6-x form the
            // reverse ramp, each in listData order.
            this.pars = parIn;

            this.ForwardUnfilt = listData.Where(s => s.EleNo == EleSt).ToList();
            this.ReverseUnfilt = listData.Where(s => s.EleNo == (EleSt + 1)).ToList();

            this.Forward = this.FilterThrowOut(this.ForwardUnfilt, isAirDevice);
            this.Reverse = this.FilterThrowOut(this.ReverseUnfilt, isAirDevice);

            this.CalculateAcceleration(this.ForwardUnfilt);
            this.CalculateAcceleration(this.ReverseUnfilt);
        }


        /// <summary>
        /// Filter method to throwOut the unstable begin and end
        /// </summary>
        /// <param name="signal"></param>
        /// <returns></returns>
        private List<DryCalibData> FilterThrowOut(List<DryCalibData> signal, bool isAirDevice)
        {

            // With 100 points, 10 trimmed at the start and 5 at the end, GetRange(10, 85) keeps
            // indices 10 to 94.
            int iStart = this.pars.NoOfPointsInStartToThrow;
            int iLength = 0;

            if(isAirDevice)
            {
                iLength = signal.Count - iStart - this.pars.NoOfPointsInEndToThrow_AIR;
            }
            else
            {
                iStart = this.pars.NoOfPointsInStartToThrow_BALL;
                iLength = signal.Count - iStart - this.pars.NoOfPointsInEndToThrow;
            }


            // When the trims use up the whole ramp, the result is null rather than an empty list.
            if (iLength > 0)
                return signal.GetRange(iStart, iLength);
            else
                return null;
        }

        private void CalculateAcceleration(List<DryCalibData> calData)
        {
            // Each acceleration spans two samples on either side, so the first two and last two
            // points lack a full window and are set to zero.
            const int iStampDistance = 2;

            for (int i = 0; i < iStampDistance; i++)
            {
                calData[i].Acceleration = 0;
            }
            for (int i = calData.Count - iStampDistance; i < calData.Count; i++)
            {
                calData[i].Acceleration = 0;
            }

            for (int i = iStampDistance; i < (calData.Count - iStampDistance); i++)
            {
                // The factor 2π/60 turns revolutions per minute into radians per second. For
                // example, if Omega rises from 100 to 160 between times 1.0 and 1.4, the speed
                // change is about 6.283 and the acceleration about 15.71.
                double dSpeedDelta = 2 * Math.PI / 60 * (calData[i + iStampDistance].Omega - calData[i - iStampDistance].Omega);
                double dTimeDelta = calData[i + iStampDistance].Time - calData[i - iStampDistance].Time;

                calData[i].Acceleration = dSpeedDelta / dTimeDelta;
            }
        }
    }
}
