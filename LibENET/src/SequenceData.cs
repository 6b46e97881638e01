/*
 * Parses one stored sequence: a 200-byte name, a type number and ten scaled float values. The
 * scaled values are also joined into one display string.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace LibENET
{
    public class SequenceData
    {
        #region Variables

        public short nType = 0;
        public List<float> ListOmega = new List<float>();

        #endregion

        #region Ctor

        public SequenceData()
        {

        }
        public SequenceData(int seqNo, byte[] bytes)
        {
            this.SeqNo = seqNo;
            if (bytes.Length > 0)
            {
                int Index = 0;
                this.ListOmegaInManualModeInRPM = "";
                // Bytes of 127 and above are dropped. Zero bytes pass the filter and stay in Name
                // as '\0' characters.
                this.Name = Encoding.Default.GetString(bytes.Take(200).Where(s => s < 127).ToArray()); Index = 200;
                System.Console.WriteLine("Seq Name : " + this.Name);
                // Index += 2 skips two bytes after nType before the float values start.
                this.nType = ENET_PARSER.GetNextInt16(bytes, ref Index); Index += 2;
                for (int i = 0; i < 10; i++)
                {
                    float f = ENET_PARSER.GetNextFloat(bytes, ref Index);
                    // Scaling example: a raw 10.0 becomes about 95.493. It is stored in ListOmega
                    // and appended as "95.493" with a dot separator; " - " goes between values but
                    // not after the tenth.
                    f *= 9.5493f;
                    System.Console.WriteLine("Omega : " + f.ToString());
                    this.ListOmega.Add(f);
                    this.ListOmegaInManualModeInRPM += f.ToString("F3", CultureInfo.InvariantCulture);
                    if (i != 9)
                    {
                        this.ListOmegaInManualModeInRPM += " - ";
                    }
                }
            }
        }
        #endregion

        #region Property
        public int SeqNo { get; set; }
        public string Name { get; set; }
        public string ListOmegaInManualModeInRPM { get; set; }

        #endregion
    }
}
