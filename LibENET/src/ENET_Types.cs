/*
 * Turns raw byte buffers from a device into plain field objects. BR_Data reads 16-bit integers, a
 * 32-bit count and 4-byte floats at fixed positions, and the positions of the later fields depend
 * on whether the device type is MARS. It can also format some of those fields as a
 * semicolon-separated line. CorrectionData reads its unsigned 16-bit fields one after another
 * through ENET_PARSER helpers that move a shared offset forward. ChirpData only holds sweep
 * settings with a default sample time.
 */
using System;
using System.Linq;

namespace LibENET
{
    public class BR_Data
    {
        public Int16 nMode;
        public Int16 nStatus;
        public long lQ;
        public float fZeit;
        public float fTemp;
        //for MARS
        public float fUpperTemp;
        public float fMoment;
        public float fPhi;
        public float fPhiAbs;
        public float fOmega;
        public float fIstSpalt;
        public float fMotorTemp;
        public Int16 nMsTabIndex;
        public Int16 nAxStatus;

        public float fFn;
        public float fPT100Temp;
        public float fT1Fn;
        public float fT2Fn;
        public float fMomentRaw;
        public float fValue1;
        public float fValue2;
        public float fTempRaw;
        public float fTempSet;

        public BR_Data() { }
        /// <summary>
        /// An empty array leaves every field at zero. Otherwise the buffer must cover the chosen
        /// layout, which is 84 bytes for MARS and 60 for other types. A shorter buffer makes
        /// BitConverter throw once Take returns fewer bytes than it needs.
        /// </summary>
        public BR_Data(byte[] bytes, eDevType devType)
        {
            if (bytes.Length == 0) return;
            nMode = BitConverter.ToInt16(bytes.Skip(0).Take(2).ToArray(),0);
            nStatus = BitConverter.ToInt16(bytes.Skip(2).Take(2).ToArray(), 0);
            // The count is read as a 32-bit value from bytes 4 to 7 and widened to long.
            lQ = BitConverter.ToInt32(bytes.Skip(4).Take(4).ToArray(),0);
            // Float slot 2 is bytes 8 to 11, straight after lQ, and slot 3 is bytes 12 to 15.
            fZeit = GetSingle(bytes, 2);
            fTemp = GetSingle(bytes, 3);

            Console.WriteLine("Dev Type BR:" + devType.ToString());
            
            if (devType == eDevType.MARS)
            {
                // MARS puts fUpperTemp at slot 4 (bytes 16 to 19). This moves every later field
                // one slot, or 4 bytes, further than in the other layout.
                fUpperTemp = GetSingle(bytes, 4);
                fMoment = GetSingle(bytes, 5);
                fPhi = GetSingle(bytes, 6);
                fPhiAbs = GetSingle(bytes, 7);
                fOmega = GetSingle(bytes, 8);
                fIstSpalt = GetSingle(bytes, 9);
                fMotorTemp = GetSingle(bytes, 10);
                // The two 16-bit values share slot 11 (bytes 44 to 47), so the floats start again
                // at slot 12.
                nMsTabIndex = BitConverter.ToInt16(bytes.Skip(44).Take(2).ToArray(), 0);
                nAxStatus = BitConverter.ToInt16(bytes.Skip(46).Take(2).ToArray(), 0);
                // fFn, fPT100Temp, fT1Fn, fT2Fn and fMomentRaw are read only in the MARS layout.
                // Other device types leave them at zero.
                fFn = GetSingle(bytes, 12);
                fPT100Temp = GetSingle(bytes, 13);
                fT1Fn = GetSingle(bytes, 14);
                fT2Fn = GetSingle(bytes, 15);
                fMomentRaw = GetSingle(bytes, 16);
                fValue1 = GetSingle( bytes, 17);
                fValue2 = GetSingle(bytes, 18);
                fTempRaw = GetSingle(bytes, 19);
                fTempSet = GetSingle(bytes, 20);
            } else
            {
                fMoment = GetSingle(bytes, 4);
                fPhi = GetSingle(bytes, 5);
                fPhiAbs = GetSingle(bytes, 6);
                fOmega = GetSingle(bytes, 7);
                fIstSpalt = GetSingle(bytes, 8);
                fMotorTemp = GetSingle(bytes, 9);
                // Here the 16-bit pair fills slot 10 (bytes 40 to 43), and fValue1 starts again at
                // slot 11. fUpperTemp and the MARS-only fields stay zero.
                nMsTabIndex = BitConverter.ToInt16(bytes.Skip(40).Take(2).ToArray(), 0);
                nAxStatus = BitConverter.ToInt16(bytes.Skip(42).Take(2).ToArray(), 0);
                fValue1 = GetSingle(bytes, 11);
                fValue2 = GetSingle(bytes, 12);
                fTempRaw = GetSingle(bytes, 13);
                fTempSet = GetSingle(bytes, 14);
            }
        }

        /// <summary>
        /// Each value is written with three decimals, padded on the left to 12 characters and
        /// followed by a semicolon. A newline ends the line. Moment and phi are multiplied by one
        /// million, so an fMoment of 0.0000125 gives "      12.500;". The decimal separator follows
        /// the current culture.
        /// </summary>
        public string GetRotStr()
        {
            string Ret = "";
            Ret += fZeit.ToString("F3").PadLeft(12) + ";";
            Ret += fOmega.ToString("F3").PadLeft(12) + ";";
            Ret += (fMoment * 1E6).ToString("F3").PadLeft(12) + ";";
            Ret += (fPhi * 1E6).ToString("F3").PadLeft(12) + ";";
            Ret += System.Environment.NewLine;
            return Ret;
        }
        /// <summary>
        /// The slot number times 4 gives the byte offset. For example, SkipCnt 5 reads bytes 20 to
        /// 23.
        /// </summary>
        static float GetSingle(byte[] bytes, int SkipCnt)
        {
            return BitConverter.ToSingle(bytes.Skip(SkipCnt * 4).Take(4).ToArray(), 0);
        }

    }
    public class ChirpData
    {
        public UInt16 type;
        public UInt16 mode;
        public float init_freq;
        public float target_freq;
        public float target_time;
        public float sweep_time;
        public float initPhase;
        public float sample_time = 0.00025f;
        public UInt16 windowFunct;
        public float taperFract;
        public ChirpData() { }
    }
    public class CorrectionData
    {
        public UInt16 usIV;
        public UInt16 usID;
        public UInt16 usFri;
        public UInt16 usMsc;
        public UInt16 usG1G2;
        public UInt16 usIneRot;
        public UInt16 usIneOsc;
        public UInt16 usCom;
        public UInt16 usRes;
        public UInt16 usKap;
        public UInt16 usRaw;
        public UInt16 usPWM_BitOffset;
        public UInt16 usPWM_TMC;
        public UInt16 usActComplCorr;
        public UInt16 usAMC;
        public UInt16 usActInertCorr;
        public UInt16 usAmplifierMode;
        public UInt16 usG1Limit;

        public CorrectionData() { }
        /// <summary>
        /// An empty array leaves all fields at zero. Otherwise the fields are filled in declaration
        /// order, and each helper call moves Offset past what it read.
        /// </summary>
        public CorrectionData(byte[] bytes)
        {
            if (bytes.Length == 0) return;
            int Offset = 0;
            usIV = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usID = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usFri = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usMsc = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usG1G2 = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usIneRot = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usIneOsc = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usCom = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usRes = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usKap = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usRaw = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usPWM_BitOffset = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usPWM_TMC = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usActComplCorr = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usAMC = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            usActInertCorr = ENET_PARSER.GetNextUInt16(bytes, ref Offset);
            // The float read here is thrown away. The call is needed only so that Offset moves
            // past it and usG1Limit is read from the field after it.
            ENET_PARSER.GetNextFloat(bytes, ref Offset);
            usG1Limit = ENET_PARSER.GetNextUInt16(bytes, ref Offset);

        }
    }
}
