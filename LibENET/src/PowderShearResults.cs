/*
 * Decodes a pre-shear point followed by up to ten shear points from a packed record. Each point is
 * a pair of floats, sigma then tau.
 */
using System.Collections.Generic;

namespace LibENET
{    
    public struct PowShearPoint
    {
        public float fSigma;
        public float fTau;
    }
    public class PowderShearResults
    {
        private const int MaxShearPoints = 10;

        public PowShearPoint aPreShPoint = new PowShearPoint();
        public List<PowShearPoint> aShPoints = new List<PowShearPoint>();

        public PowderShearResults() { }
        public PowderShearResults(byte[] bytes)
        {
            int CurIndex = 0;
            if (bytes.Length == 0) return;
            
            // aPreShPoint is a struct field, so its members are set in place.
            aPreShPoint.fSigma = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            aPreShPoint.fTau = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);

            for (int i = 0; i < MaxShearPoints; i++)
            {
                PowShearPoint pt = new PowShearPoint();
                pt.fSigma = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
                pt.fTau = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
                // A pair with both values zero ends the list, and no further bytes are read. A
                // pair with only one zero is kept. Three points and a terminator consume 40 bytes.
                if(pt.fSigma == 0 && pt.fTau == 0)
                {
                    break;
                }
                else
                {
                    aShPoints.Add(pt);
                }                
            }
        }
    }
}
