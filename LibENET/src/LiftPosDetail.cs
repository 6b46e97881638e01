/*
 * Decodes a 102-byte lift position record into private fields, all packed with no gaps. It reads
 * thirteen 32-bit integers, a 16-bit integer, one more 32-bit integer and eleven floats. The
 * position fields are long, but only four bytes are read for each.
 */
namespace LibENET
{
    public class LiftPosDetail : ENET_PARSER
    {
        long lPosAbs;
        long lPosAbsWithOffset;
        long lSollPosAbs;
        long lStartPosAbs;
        long lMessPosAbs;
        long lMaxPosAbs;
        long lMinPosAbs;
        long lMidPosAbs;
        long lStopPosHMI;
        long lStopPosHMIDown;
        long lStopPosRheoWin;
        long lForceUpStartPos;
        long lNullPosAbs;
        short lNullPosAbsIsAdj;
        long lNullPosAbsOld;
        float fFnNull;
        float fFn1;
        float fFn2;
        float fSpaltMess;
        float fSpaltIst;
        float fSpaltSet;
        float fSpaltSetHmi;
        float fSpaltSoll;
        float fSpaltOffset;
        float fSpaltError;
        float fWegSoll;

        public LiftPosDetail()
        {

        }
        public LiftPosDetail(byte[] bytes)
        {
            int CurIndex = 0;
            if (bytes.Length == 0) return;
            // GetNextInt32 sign-extends into the long, so FF FF FF FF becomes -1, not 4294967295.
            // The upper half of each long never carries data from the record.
            lPosAbs = GetNextInt32(bytes, ref CurIndex);
            lPosAbsWithOffset = GetNextInt32(bytes, ref CurIndex);
            lSollPosAbs = GetNextInt32(bytes, ref CurIndex);
            lStartPosAbs = GetNextInt32(bytes, ref CurIndex);
            lMessPosAbs = GetNextInt32(bytes, ref CurIndex);
            lMaxPosAbs = GetNextInt32(bytes, ref CurIndex);
            lMinPosAbs = GetNextInt32(bytes, ref CurIndex);
            lMidPosAbs = GetNextInt32(bytes, ref CurIndex);
            lStopPosHMI = GetNextInt32(bytes, ref CurIndex);
            lStopPosHMIDown = GetNextInt32(bytes, ref CurIndex);
            lStopPosRheoWin = GetNextInt32(bytes, ref CurIndex);
            lForceUpStartPos = GetNextInt32(bytes, ref CurIndex);
            lNullPosAbs = GetNextInt32(bytes, ref CurIndex);
            // Only two bytes are read at offset 52, so lNullPosAbsOld starts at 54 and every later
            // field sits two bytes off a four-byte boundary. Widening this read would shift them
            // all.
            lNullPosAbsIsAdj = GetNextInt16(bytes, ref CurIndex);
            lNullPosAbsOld = GetNextInt32(bytes, ref CurIndex);
            // The floats fFnNull through fWegSoll occupy offsets 58 to 101.
            fFnNull = GetNextFloat(bytes, ref CurIndex);
            fFn1 = GetNextFloat(bytes, ref CurIndex);
            fFn2 = GetNextFloat(bytes, ref CurIndex);
            fSpaltMess = GetNextFloat(bytes, ref CurIndex);
            fSpaltIst = GetNextFloat(bytes, ref CurIndex);
            fSpaltSet = GetNextFloat(bytes, ref CurIndex);
            fSpaltSetHmi = GetNextFloat(bytes, ref CurIndex);
            fSpaltSoll = GetNextFloat(bytes, ref CurIndex);
            fSpaltOffset = GetNextFloat(bytes, ref CurIndex);
            fSpaltError = GetNextFloat(bytes, ref CurIndex);
            fWegSoll = GetNextFloat(bytes, ref CurIndex);
        }
    }
}
