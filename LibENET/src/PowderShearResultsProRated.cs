/*
 * Decodes two fixed blocks of ten (sigma, tau) float pairs, pre-shear points then shear points,
 * 160 bytes in all. It keeps only the pairs that are not both zero.
 */
using System;
using System.Collections.Generic;

namespace LibENET
{
    public class PowderShearResultsProRated
    {
        private const int MaxShearPoints = 10;

        public List<PowShearPoint> aPreShPoint = new List<PowShearPoint>();
        public List<PowShearPoint> aShPoints = new List<PowShearPoint>();

        public PowderShearResultsProRated() { }
        public PowderShearResultsProRated(byte[] bytes)
        {
            int CurIndex = 0;
            if (bytes.Length == 0) return;

            AddDataToList(ref aPreShPoint, ref CurIndex, bytes);
            AddDataToList(ref aShPoints, ref CurIndex, bytes);
        }

        private static void AddDataToList(ref List<PowShearPoint> list, ref int Index, byte[] bytes)
        {
            for (int i = 0; i < MaxShearPoints; i++)
            {
                PowShearPoint pt = new PowShearPoint();
                pt.fSigma = ENET_PARSER.GetNextFloat(bytes, ref Index);
                pt.fTau = ENET_PARSER.GetNextFloat(bytes, ref Index);
                // Zero pairs are skipped but the loop goes on, so all ten pairs are consumed. A
                // nonzero pair that follows a zero one is still kept.
                if (pt.fSigma != 0 || pt.fTau != 0)
                {
                    list.Add(pt);
                }
            }
        }
    }
}
