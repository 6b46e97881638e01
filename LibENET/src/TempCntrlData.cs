/*
 * Parses one controller record from a shared buffer and index, so several records can be read back
 * to back. It also derives fPower from two of the values read.
 */
namespace LibENET
{
    public class TempCntrlData : ENET_PARSER
    {
        public float fTemp;
        public float fTempVis;
        public float fTempRaw;
        public float fOffset;
        public float fRegTemp;
        public float fTsoll;
        public float fTsollReg;
        public float u0;
        public float f0;
        public int nRegelung;
        public int nKuehlmed;
        public float fDriveVal;
        public float fTemp_St;
        public float fI;
        public float fTempGradient;
        public float fMeasRes;
        public float fADC_Ref;
        public float fADC_Ref_Raw;
        /// <summary>
        /// The nErr counters are read as 32-bit integers but stored as floats. Not every integer
        /// above 16,777,216 can be represented; for example, 16,777,217 is stored as 16,777,216.
        /// </summary>
        public float nErrCntShortCircuit;
        public float nErrClrCntSC;
        public float nErrCntLeakage;
        public float nErrClrCntLeak;
        public float nErrCntADC_Ref;
        public float nErrClrCntADC_Ref;
        public float fPower;
        public TempCntrlData()
        {

        }
        /// <summary>
        /// Index is the caller's cursor. It advances past the 24 values read, 96 bytes at four
        /// bytes each. For an empty buffer it is left untouched and the fields stay zero.
        /// </summary>
        public TempCntrlData(byte[] bytes, ref int Index)
        {
            if (bytes.Length != 0)
            {
                this.fTemp = GetNextFloat(bytes, ref Index);
                this.fTempVis = GetNextFloat(bytes, ref Index);
                this.fTempRaw = GetNextFloat(bytes, ref Index);
                this.fOffset = GetNextFloat(bytes, ref Index);
                this.fRegTemp = GetNextFloat(bytes, ref Index);
                this.fTsoll = GetNextFloat(bytes, ref Index);
                this.fTsollReg = GetNextFloat(bytes, ref Index);
                this.u0 = GetNextFloat(bytes, ref Index);
                this.f0 = GetNextFloat(bytes, ref Index);
                this.nRegelung = GetNextInt32(bytes, ref Index);
                this.nKuehlmed = GetNextInt32(bytes, ref Index);
                this.fDriveVal = GetNextFloat(bytes, ref Index);
                this.fTemp_St = GetNextFloat(bytes, ref Index);
                this.fI = GetNextFloat(bytes, ref Index);
                this.fTempGradient = GetNextFloat(bytes, ref Index);
                this.fMeasRes = GetNextFloat(bytes, ref Index);
                this.fADC_Ref = GetNextFloat(bytes, ref Index);
                this.fADC_Ref_Raw = GetNextFloat(bytes, ref Index);
                this.nErrCntShortCircuit = GetNextInt32(bytes, ref Index);
                this.nErrClrCntSC = GetNextInt32(bytes, ref Index);
                this.nErrCntLeakage = GetNextInt32(bytes, ref Index);
                this.nErrClrCntLeak = GetNextInt32(bytes, ref Index);
                this.nErrCntADC_Ref = GetNextInt32(bytes, ref Index);
                this.nErrClrCntADC_Ref = GetNextInt32(bytes, ref Index);
                // Computed, not read. With u0 = 0.5 and fI = 2, fPower is 24 * 0.5 * 2 = 24. The
                // absolute value keeps it non-negative, so fI = -2 also gives 24.
                this.fPower = System.Math.Abs(24 * u0 * fI);
            }
        }
    }
}
