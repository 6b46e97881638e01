/*
 * Unpacks a fixed status record of unsigned counters, flags and float readings from a received
 * reply buffer. Fields are read one after another from offset 3 in declaration order, so that
 * order is the buffer layout.
 */
using System;

namespace LibENET
{
    public class SystemData
    {
        #region Variables

        public ushort usIV;
        public ushort usID;
        public uint ulVersion;
        public ushort usDsCpu;
        public ushort usDsIp;
        public ushort usDsMotCon;
        public ushort usDsComm;
        public uint ulTimer0Cnt;
        public uint ulTimer2Cnt;
        public ushort usU1Comm;
        public ushort usFocState;
        public ushort us7;
        public ushort us8;
        public float fMagnetPos1;
        public float fMagnetPos2;
        public float fMscAmpl;
        public float fMotorTemp;
        public float fPhA_Offset;
        public float fPhB_Offset;
        public float fPhC_Offset;
        public float afReserved;

        #endregion

        #region Ctor

        public SystemData()
        {

        }
        /// <summary>
        /// A null buffer throws at bytes.Length, and an empty one leaves all fields at zero. A
        /// non-empty buffer must hold the whole record after offset 3.
        /// </summary>
        public SystemData(byte[] bytes)
        {
            if (bytes.Length > 0)
            {
                // 0 socket- 1 command - 2 data size
                int Index = 3;
                // With two bytes per ushort and four per uint and float, the record spans 64
                // bytes, offsets 3 through 66. The readers take Index by ref, so each one
                // continues where the last stopped.
                usIV = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                usID = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                ulVersion = ENET_PARSER.GetNextUInt32(bytes, ref Index);
                usDsCpu = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                usDsIp = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                usDsMotCon = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                usDsComm = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                ulTimer0Cnt = ENET_PARSER.GetNextUInt32(bytes, ref Index);
                ulTimer2Cnt = ENET_PARSER.GetNextUInt32(bytes, ref Index);
                usU1Comm = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                usFocState = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                us7 = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                us8 = ENET_PARSER.GetNextUInt16(bytes, ref Index);
                // The eight floats follow the 16-bit and 32-bit fields directly, starting 32 bytes
                // into the record.
                fMagnetPos1 = ENET_PARSER.GetNextFloat(bytes, ref Index);
                fMagnetPos2 = ENET_PARSER.GetNextFloat(bytes, ref Index);
                fMscAmpl = ENET_PARSER.GetNextFloat(bytes, ref Index);
                fMotorTemp = ENET_PARSER.GetNextFloat(bytes, ref Index);
                fPhA_Offset = ENET_PARSER.GetNextFloat(bytes, ref Index);
                fPhB_Offset = ENET_PARSER.GetNextFloat(bytes, ref Index);
                fPhC_Offset = ENET_PARSER.GetNextFloat(bytes, ref Index);
                afReserved = ENET_PARSER.GetNextFloat(bytes, ref Index);
            }
        }
        #endregion
    }
}
