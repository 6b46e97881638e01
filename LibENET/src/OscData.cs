/*
 * Holds one oscillation sample and formats selected values as a semicolon-separated row. The
 * sample is filled either from a 104-byte binary record or from a text line of key:value tokens.
 * The binary path reads fields in declaration order. The text path matches tokens against fixed
 * keys and then rescales the torque.
 */
using System;
using System.Linq;

namespace LibENET
{
    public class OscData : ENET_PARSER
    {
        public Int16 nMode;
        public Int16 nTabLength;
        public Int32 lQ;
        public float fZeit;
        public float fTemp;
        public float fUpperTemp;
        public float fIstSpalt;
        public float fTempMotor;
        public float fTorque;
        public float fPhi;
        public float fPhiAbs;
        public float fSet;
        public float fFreq;
        public float fDeltaPhi;
        public float fDeltaPhiR;
        public float fM0;
        public float fAmpPhi;
        public float fTau0;
        public float fGamma0;
        public float fG1;
        public float fG2;
        public int nSteps;
        public float fTempPT100;
        public float fFn;
        public float fExtern;
        public float fAIN1;
        public float fAIN2;

        public float fM0_Raw;
        public float fGamma0_Raw;


        public OscData()
        {

        }
        public OscData(byte[] bytes)
        {
            int CurIndex = 0;
            if (bytes.Length == 0) return;
            // Offsets 0 and 2 are 16-bit integers, so lQ starts at 4 and the eighteen floats fZeit
            // to fG2 fill 8 to 79.
            nMode = GetNextInt16(bytes, ref CurIndex);
            nTabLength = GetNextInt16(bytes, ref CurIndex);
            lQ = GetNextInt32(bytes, ref CurIndex);
            fZeit = GetNextFloat(bytes, ref CurIndex);
            fTemp = GetNextFloat(bytes, ref CurIndex);
            fUpperTemp = GetNextFloat(bytes, ref CurIndex);
            fIstSpalt = GetNextFloat(bytes, ref CurIndex);
            fTempMotor = GetNextFloat(bytes, ref CurIndex);
            fTorque = GetNextFloat(bytes, ref CurIndex);
            fPhi = GetNextFloat(bytes, ref CurIndex);
            fPhiAbs = GetNextFloat(bytes, ref CurIndex);
            fSet = GetNextFloat(bytes, ref CurIndex);
            fFreq = GetNextFloat(bytes, ref CurIndex);
            fDeltaPhi = GetNextFloat(bytes, ref CurIndex);
            fDeltaPhiR = GetNextFloat(bytes, ref CurIndex);
            fM0 = GetNextFloat(bytes, ref CurIndex);
            fAmpPhi = GetNextFloat(bytes, ref CurIndex);
            fTau0 = GetNextFloat(bytes, ref CurIndex);
            fGamma0 = GetNextFloat(bytes, ref CurIndex);
            fG1 = GetNextFloat(bytes, ref CurIndex);
            fG2 = GetNextFloat(bytes, ref CurIndex);
            // nSteps is an integer at 80 inside the float run, and the last five floats fill 84 to
            // 103.
            nSteps = GetNextInt32(bytes, ref CurIndex);
            fTempPT100 = GetNextFloat(bytes, ref CurIndex);
            fFn = GetNextFloat(bytes, ref CurIndex);
            fExtern = GetNextFloat(bytes, ref CurIndex);
            fAIN1 = GetNextFloat(bytes, ref CurIndex);
            fAIN2 = GetNextFloat(bytes, ref CurIndex);
        }

        public OscData(string RheowinLine)
        {
            // Only tokens separated by single spaces and containing a colon are kept. For example,
            // "t:1.5 T:25 ok" yields two tokens.
            string[] split = RheowinLine.Split(' ').Where(s => s.Contains(":")).ToArray();

            for (int i = 0; i < split.Length; i++)
            {
                // Every key is tried against every token, so a later token with the same key
                // overwrites an earlier value. Fn and Gap both write fFn, and fM0 writes fTorque.
                ParseVal(ref fZeit, split[i], "t");
                ParseVal(ref fTemp, split[i], "T");
                ParseVal(ref fPhi, split[i], "dPhi");
                ParseVal(ref fPhiAbs, split[i], "PhiAbsMean");
                ParseVal(ref fTau0, split[i], "fTau0");
                ParseVal(ref fGamma0, split[i], "Gamma0");
                ParseVal(ref fG1, split[i], "G'");
                ParseVal(ref fG2, split[i], "G''");
                ParseVal(ref fFn, split[i], "Fn");
                ParseVal(ref fFn, split[i], "Gap");
                ParseVal(ref fTorque, split[i], "fM0");
                ParseVal(ref fSet, split[i], "fSetValue");

            }

            // Values with a magnitude below 0.00001, including zero, stay as parsed. Larger ones
            // are scaled up, e.g. 0.0025 becomes 2500.
            if (Math.Abs(fTorque) >= 0.00001)
            {
                fTorque *= 1000000;
            }

        }
        private static void ParseVal(ref float valToGo, string s, string searchText)
        {
            // Appending the colon matches only the end of a key, so "T:" skips "fTau0:", but a
            // longer key that ends the same way, such as "dT:", still matches.
            searchText += ":";
            if (s.Contains(searchText))
            {
                // The key is cut out with Replace, and the rest of the token goes to
                // TC_Base.ParseString, whose result is narrowed to float.
                valToGo = (float)TC_Base.ParseString(s.Replace(searchText, ""));
            }
        }

        public string GetOscStr()
        {
            string sOut = "";
            // Each value is padded to 12 characters, ends with ';', and uses the current culture's
            // number format. fZeit gets two decimals and fFreq the default format.
            sOut += fZeit.ToString("F2").PadLeft(12) + ";";
            sOut += fFreq.ToString().PadLeft(12) + ";";
            // Torque and phase are multiplied by 1,000,000 and printed with three decimals, so an
            // fTorque of 0.0025 prints as 2500.000.
            sOut += (fTorque*1000000.0).ToString("F3").PadLeft(12) + ";";
            sOut += (fPhi*1000000.0).ToString("F3").PadLeft(12) + ";";
            sOut += Environment.NewLine;
            return sOut;
        }
    }
}
