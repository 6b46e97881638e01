/*
 * Combines two controller records and two WT_Data records, read in sequence from one buffer
 * through a shared index. The result is stamped with the local time of parsing.
 */
using System;

namespace LibENET
{
    public class TempDetailBinData
    {
        public DateTime timestamp;
        public double DeltaTime;
        public int PointNo;
        public TempCntrlData ZH1 = new TempCntrlData();
        public WT_Data WT1 = new WT_Data();
        public TempCntrlData ZH2 = new TempCntrlData();
        public WT_Data WT2 = new WT_Data();

        public TempDetailBinData()
        {

        }
        /// <summary>
        /// The order ZH1, WT1, ZH2, WT2 is the buffer layout. Neither constructor sets DeltaTime or
        /// PointNo.
        /// </summary>
        public TempDetailBinData(byte[] bytes)
        {
            int Index = 0;

            if (bytes.Length != 0)
            {
                timestamp = DateTime.Now;
                this.ZH1 = new TempCntrlData(bytes, ref Index);
                this.WT1 = new WT_Data(bytes, ref Index);
                this.ZH2 = new TempCntrlData(bytes, ref Index);
                this.WT2 = new WT_Data(bytes, ref Index);
            }
        }
    }
}
