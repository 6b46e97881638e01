/*
 * Turns a byte buffer into TouchData records. It reads a record count, then a total count, then
 * seven 16-bit fields per record, and gives every record the first record's StartTime so that
 * T_in_Sec counts seconds since the first touch.
 */
using System;
using System.Collections.Generic;

namespace LibENET
{
    public class TouchData
    {
        public int No { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int EvType { get; set; }
        public int NoTouchP { get; set; }

        public string Time
        {
            get
            {
                // D2 pads each part to two digits, so 9:5:7 becomes "09:05:07".
                return Hour.ToString("D2") + ":" + Min.ToString("D2") + ":" + Sec.ToString("D2");
            }
        }
        public int T_in_Sec
        {
            get
            {
                return Hour * 3600 + Min * 60 + Sec - StartTime;
            }
        }

        public int Hour;
        public int Min;
        public int Sec;

        public int StartTime;
        public static List<TouchData> BytesToTouchData(byte[] bytes)
        {
            List<TouchData> t = new List<TouchData>();
            int ix = 0;
            UInt16 n = ENET_PARSER.GetNextUInt16(bytes, ref ix);
            // This value is only logged; the loop runs on n.
            UInt16 TotalTouchCount = ENET_PARSER.GetNextUInt16(bytes, ref ix);
            Console.WriteLine("TotalTouchCount:" + TotalTouchCount);
            for (int i = 0; i < n; i++)
            {
                TouchData to = new TouchData();

                to.X = ENET_PARSER.GetNextUInt16(bytes, ref ix);
                to.Y = ENET_PARSER.GetNextUInt16(bytes, ref ix);
                to.EvType = ENET_PARSER.GetNextUInt16(bytes, ref ix);
                to.NoTouchP = ENET_PARSER.GetNextUInt16(bytes, ref ix);
                to.Hour = ENET_PARSER.GetNextUInt16(bytes, ref ix);
                to.Min = ENET_PARSER.GetNextUInt16(bytes, ref ix);
                to.Sec = ENET_PARSER.GetNextUInt16(bytes, ref ix);
                to.No = i;
                t.Add(to);
                // When i is 0, StartTime is still 0, so T_in_Sec yields the first record's
                // absolute seconds. For example, 10:00:05 gives 36005, after which its own
                // T_in_Sec is 0 and a later 10:00:20 record reads 15.
                if (i == 0)
                {
                to.StartTime=t[0].T_in_Sec;
                }
                else { to.StartTime= t[0].StartTime;}

            }
            return t;
        }
    }
}
