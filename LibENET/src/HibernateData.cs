/*
 * Decodes a 64-byte status record into private fields. The record holds thirteen unsigned 32-bit
 * words and three floats, read back to back in declaration order through the inherited readers.
 * The parameterless constructor and an empty array both leave every field zero.
 */
using System;

namespace LibENET
{
    public class HibernateData : ENET_PARSER
    {
        UInt32 nState;
        UInt32 unV1;
        UInt32 unV2;
        UInt32 unV3;
        UInt32 unV4;
        float fV5;
        UInt32 unV6;
        UInt32 unV7;
        UInt32 unV8;
        UInt32 unDeviceOnTime;
        UInt32 unCumulativeJobTime;
        UInt32 unFatalErrorCnt;
        UInt32 unInitErrorCnt;
        UInt32 unLastFatalErrCode;
        float fV14;
        float fV15;

        public HibernateData()
        {

        }
        public HibernateData(byte[] bytes)
        {
            int CurIndex = 0;
            // An empty array means no data. A non-empty one shorter than 64 bytes makes a reader
            // throw partway through, and bytes past 64 are ignored.
            if (bytes.Length == 0) return;
            nState = GetNextUInt32(bytes, ref CurIndex);
            unV1 = GetNextUInt32(bytes, ref CurIndex);
            unV2 = GetNextUInt32(bytes, ref CurIndex);
            unV3 = GetNextUInt32(bytes, ref CurIndex);
            unV4 = GetNextUInt32(bytes, ref CurIndex);
            // At offset 20 the four bytes are decoded as a float, not as an integer.
            fV5 = GetNextFloat(bytes, ref CurIndex);
            unV6 = GetNextUInt32(bytes, ref CurIndex);
            unV7 = GetNextUInt32(bytes, ref CurIndex);
            unV8 = GetNextUInt32(bytes, ref CurIndex);
            unDeviceOnTime = GetNextUInt32(bytes, ref CurIndex);
            unCumulativeJobTime = GetNextUInt32(bytes, ref CurIndex);
            unFatalErrorCnt = GetNextUInt32(bytes, ref CurIndex);
            unInitErrorCnt = GetNextUInt32(bytes, ref CurIndex);
            unLastFatalErrCode = GetNextUInt32(bytes, ref CurIndex);
            fV14 = GetNextFloat(bytes, ref CurIndex);
            fV15 = GetNextFloat(bytes, ref CurIndex);

        }

    }
}
