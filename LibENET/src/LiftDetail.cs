/*
 * Decodes a 212-byte lift status record into 53 public fields of four bytes each. They are read in
 * declaration order, so each field's offset is four times its position. The parameterless
 * constructor and an empty array leave all fields zero. A shorter non-empty array makes a reader
 * throw, and bytes past 212 are ignored.
 */
using System;

namespace LibENET
{
    public class LiftDetail : ENET_PARSER
    {
        /// <summary>
        /// Field declaration order mirrors the read order in the byte constructor. A new field must
        /// be added in both places at the matching offset.
        /// </summary>
        public UInt32 unStatus;
        public int nInit;
        public int nError;
        public UInt32 unMoveCycleCnt;
        public int nDirLast;
        public int nInitReq;
        public int nActReq;
        public int nActNum;
        public float fValue1;
        public float fValue2;
        public int nMessPosDir;
        public int nFunktion;
        public UInt32 unControl;
        public int nNpFunktion;
        public int TempUnitSensorChange;
        public int nNewGeometry;
        public float fTemp;
        public float fLiftNPTemp;
        public int nLiftNpGeo;
        public float fLiftKThermoGap;
        public float fLiftFnNullSuch;
        public float fLiftNullSuchV;
        public float fNmax;
        public float fNmaxGK;
        public float fNgrenzUp;
        public float fNgrenzDown;
        public float fNslowHmi;
        public float fNist;
        public float fNsoll;
        public float fNSollLast;
        public float fNsollUmpos;
        public float fGeschwIst;
        public float fFnSoll;
        public float fFn;
        public float fFn_Unfilt;
        public float fFnRat;
        public float fFnMessPos;
        public float fFnOberePos;
        public float fRegFn;
        public float fFnChange;
        public float fFnMemory;
        public float fFnAlt;
        public float fFnWaitSoll;
        public UInt32 unFnCnt;
        public int nRatMode;
        public int nRatStateThermoGap;
        public int nRatStateAt;
        public float fGSternLimit;
        public float fGSternLimitHyst;
        public int nDataValid;
        public float fLiftNSoll;
        public UInt32 usLiftSlowReason;
        public UInt32 usLiftNotStop;
        public LiftDetail()
        {

        }
        /// <summary>
        /// Reads the record from offset 0, with one running index shared by all 53 reads.
        /// </summary>
        public LiftDetail(byte[] bytes)
        {
            int CurIndex = 0;
            if (bytes.Length == 0) return;
            // Offsets 0 to 28 hold eight integer words. Choosing int or UInt32 only decides how
            // the bits are read: FF FF FF FF is -1 as int and 4294967295 as UInt32.
            unStatus = GetNextUInt32(bytes, ref CurIndex);
            nInit = GetNextInt32(bytes, ref CurIndex);
            nError = GetNextInt32(bytes, ref CurIndex);
            unMoveCycleCnt = GetNextUInt32(bytes, ref CurIndex);
            nDirLast = GetNextInt32(bytes, ref CurIndex);
            nInitReq = GetNextInt32(bytes, ref CurIndex);
            nActReq = GetNextInt32(bytes, ref CurIndex);
            nActNum = GetNextInt32(bytes, ref CurIndex);
            // Offsets 32 and 36 are floats. Reordering these calls or changing a reader's width
            // shifts every later field.
            fValue1 = GetNextFloat(bytes, ref CurIndex);
            fValue2 = GetNextFloat(bytes, ref CurIndex);
            nMessPosDir = GetNextInt32(bytes, ref CurIndex);
            nFunktion = GetNextInt32(bytes, ref CurIndex);
            unControl = GetNextUInt32(bytes, ref CurIndex);
            nNpFunktion = GetNextInt32(bytes, ref CurIndex);
            TempUnitSensorChange = GetNextInt32(bytes, ref CurIndex);
            nNewGeometry = GetNextInt32(bytes, ref CurIndex);
            // Offset 64 starts a run that mixes floats with the integer nLiftNpGeo at 72. Each
            // call must keep the reader that matches its field type.
            fTemp = GetNextFloat(bytes, ref CurIndex);
            fLiftNPTemp = GetNextFloat(bytes, ref CurIndex);
            nLiftNpGeo = GetNextInt32(bytes, ref CurIndex);
            fLiftKThermoGap = GetNextFloat(bytes, ref CurIndex);
            fLiftFnNullSuch = GetNextFloat(bytes, ref CurIndex);
            fLiftNullSuchV = GetNextFloat(bytes, ref CurIndex);
            // Offsets 88 to 168 hold twenty-one consecutive floats, fNmax through fFnWaitSoll.
            fNmax = GetNextFloat(bytes, ref CurIndex);
            fNmaxGK = GetNextFloat(bytes, ref CurIndex);
            fNgrenzUp = GetNextFloat(bytes, ref CurIndex);
            fNgrenzDown = GetNextFloat(bytes, ref CurIndex);
            fNslowHmi = GetNextFloat(bytes, ref CurIndex);
            fNist = GetNextFloat(bytes, ref CurIndex);
            fNsoll = GetNextFloat(bytes, ref CurIndex);
            fNSollLast = GetNextFloat(bytes, ref CurIndex);
            fNsollUmpos = GetNextFloat(bytes, ref CurIndex);
            fGeschwIst = GetNextFloat(bytes, ref CurIndex);
            fFnSoll = GetNextFloat(bytes, ref CurIndex);
            fFn = GetNextFloat(bytes, ref CurIndex);
            fFn_Unfilt = GetNextFloat(bytes, ref CurIndex);
            fFnRat = GetNextFloat(bytes, ref CurIndex);
            fFnMessPos = GetNextFloat(bytes, ref CurIndex);
            fFnOberePos = GetNextFloat(bytes, ref CurIndex);
            fRegFn = GetNextFloat(bytes, ref CurIndex);
            fFnChange = GetNextFloat(bytes, ref CurIndex);
            fFnMemory = GetNextFloat(bytes, ref CurIndex);
            fFnAlt = GetNextFloat(bytes, ref CurIndex);
            fFnWaitSoll = GetNextFloat(bytes, ref CurIndex);
            // Offset 172 holds an unsigned count, followed by three signed integers at 176 to 184.
            unFnCnt = GetNextUInt32(bytes, ref CurIndex);
            nRatMode = GetNextInt32(bytes, ref CurIndex);
            nRatStateThermoGap = GetNextInt32(bytes, ref CurIndex);
            nRatStateAt = GetNextInt32(bytes, ref CurIndex);
            // Floats sit at 188, 192 and 200, around the integer nDataValid at 196.
            fGSternLimit = GetNextFloat(bytes, ref CurIndex);
            fGSternLimitHyst = GetNextFloat(bytes, ref CurIndex);
            nDataValid = GetNextInt32(bytes, ref CurIndex);
            fLiftNSoll = GetNextFloat(bytes, ref CurIndex);
            // The last two words, at 204 and 208, are read as full 32-bit unsigned values. The
            // record ends at byte 212.
            usLiftSlowReason = GetNextUInt32(bytes, ref CurIndex);
            usLiftNotStop = GetNextUInt32(bytes, ref CurIndex);
        }
    }
}
