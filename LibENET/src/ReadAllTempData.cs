/*
 * Decodes a 28-byte record of seven consecutive floats into public fields, in declaration order.
 */
namespace LibENET
{
    public class ReadAllTempData
    {
        public float ZH1_fTemp;
        public float WT1_fTemp;
        public float ZH2_fTemp;
        public float WT2_fTemp;
        public float ZH1_fTsoll;
        public float ZH1_nRegelung;
        public float ZH1_fRaw;

        public ReadAllTempData() { }
        public ReadAllTempData(byte[] bytes) {
            // An empty array leaves all fields zero. A shorter non-empty one makes a reader throw.
            if (bytes.Length == 0) return;
            int CurIndex = 0;
            ZH1_fTemp = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            WT1_fTemp = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            ZH2_fTemp = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            WT2_fTemp = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            ZH1_fTsoll = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            // ZH1_nRegelung is read as a float, like the other six fields.
            ZH1_nRegelung = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            ZH1_fRaw = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
        }
    }
}
