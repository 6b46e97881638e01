/*
 * Decodes a 52-byte controller record of thirteen consecutive floats into public fields, in
 * declaration order at offsets 0 to 48.
 */
namespace LibENET
{
    public class PeltCntrlData : ENET_PARSER
    {
        public float fSet;
        public float fMeas;
        public float fKP;
        public float fD0I;
        public float fFeedFwd;
        public float fYkMax;
        public float fYkMin;
        public float fYkP;
        public float fYkI;
        public float fYkIold;
        public float fYk;
        public float fXd;
        public float fXdAlt;

        public PeltCntrlData()
        {

        }
        public PeltCntrlData(byte[] bytes)
        {
            int CurIndex = 0;
            // An empty array leaves every field zero. A non-empty array under 52 bytes makes a
            // reader throw, and bytes past 52 are ignored.
            if (bytes.Length == 0) return;
            fSet = GetNextFloat(bytes, ref CurIndex);
            fMeas = GetNextFloat(bytes, ref CurIndex);
            fKP = GetNextFloat(bytes, ref CurIndex);
            fD0I = GetNextFloat(bytes, ref CurIndex);
            fFeedFwd = GetNextFloat(bytes, ref CurIndex);
            fYkMax = GetNextFloat(bytes, ref CurIndex);
            fYkMin = GetNextFloat(bytes, ref CurIndex);
            fYkP = GetNextFloat(bytes, ref CurIndex);
            fYkI = GetNextFloat(bytes, ref CurIndex);
            fYkIold = GetNextFloat(bytes, ref CurIndex);
            fYk = GetNextFloat(bytes, ref CurIndex);
            // fXd and fXdAlt are the last two floats, at offsets 44 and 48.
            fXd = GetNextFloat(bytes, ref CurIndex);
            fXdAlt = GetNextFloat(bytes, ref CurIndex);
        }
    }
}
