/*
 * Unpacks seven consecutive floats from the start of a buffer into double fields.
 */
namespace LibENET
{
    public class TempBinData : ENET_PARSER
    {

        public double TempLowerModule;
        public double TempHeatExch1;
        public double TempUpperModule;
        public double TempHeatExch2;
        public double LowerModTempReq;
        public double ZH1_nRegelung;
        public double TempDummy;

        public TempBinData()
        {

        }
        /// <summary>
        /// Index starts at 0, so the buffer has no header, and an empty buffer leaves all fields at
        /// zero. Each float widens exactly to double, so 0.1f shows as 0.100000001490116.
        /// </summary>
        public TempBinData(byte[] bytes)
        {
            int Index = 0;
            if (bytes.Length != 0)
            {
                this.TempLowerModule = GetNextFloat(bytes, ref Index);
                this.TempHeatExch1 = GetNextFloat(bytes, ref Index);
                this.TempUpperModule = GetNextFloat(bytes, ref Index);
                this.TempHeatExch2 = GetNextFloat(bytes, ref Index);
                this.LowerModTempReq = GetNextFloat(bytes, ref Index);
                this.ZH1_nRegelung = GetNextFloat(bytes, ref Index);
                this.TempDummy = GetNextFloat(bytes, ref Index);
            }
        }

    }
}
