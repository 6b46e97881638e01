/*
 * Reads five consecutive floats from the caller's buffer position and advances that position, so
 * this record can sit between others in one buffer.
 */
namespace LibENET
{
    public class WT_Data : ENET_PARSER
    {
        public float fTemp;
        public float fTsoll;
        public float fTempGrad;
        public float fTempRaw;
        public float fTempErr;

        public WT_Data()
        {

        }
        /// <summary>
        /// An empty buffer leaves i and the fields unchanged.
        /// </summary>
        public WT_Data(byte[] bytes, ref int i)
        {
            if (bytes.Length != 0)
            {
                this.fTemp = GetNextFloat(bytes, ref i);
                this.fTsoll = GetNextFloat(bytes, ref i);
                this.fTempGrad = GetNextFloat(bytes, ref i);
                this.fTempRaw = GetNextFloat(bytes, ref i);
                this.fTempErr = GetNextFloat(bytes, ref i);
            }
        }
    }
}
