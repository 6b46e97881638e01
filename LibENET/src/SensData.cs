/*
 * Holds one parameter record, reads it out of a received buffer and packs it back into a frame for
 * sending. The constructor reads the fields and ToByteArray writes them in the same fixed order,
 * so the declaration order is the wire layout, and the two must change together. The strings have
 * fixed widths: 40 bytes for szName and 20 for szSerNum. StringToBa pads or cuts them to those
 * widths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LibENET
{
    public class SensData : ENET_PARSER
    {
        #region Variables

        /// <summary>
        /// Declared in wire order. nDummy and fDummy have no logic here, but they are read and
        /// written back so that later fields keep their offsets.
        /// </summary>
        public short nVersion;
        public short nTyp;
        public short nConnect;
        public short nShaft;
        public float fA;
        public float fM;
        public float fGap;
        public float fI;
        public float fCompliance;
        public float fRi1;
        public float fRa1;
        public float fRi2;
        public float fRa2;
        public float fAngle;
        public float fHeight;
        public float fDmp;
        public float fVolume;
        public float fLength;
        public float fWidth;
        public float fThickness;
        public short nEdit;
        public short nDummy;
        public float fxyz;
        public string szName;
        public string szSerNum;
        public float fDummy;
        public float fMinFillHeight;
        public float fMaxFillHeight;

        #endregion

        #region Ctor

        /// <summary>
        /// Leaves numbers at zero and both strings null. Set szName and szSerNum before calling
        /// ToByteArray, because StringToBa throws on null.
        /// </summary>
        public SensData()
        {
        }

        /// <summary>
        /// A null buffer throws at bytes.Length, and an empty one leaves every field at its
        /// default. The readers take Index by ref, so each call continues where the previous one
        /// stopped.
        /// </summary>
        public SensData(byte[] bytes, eDevType devType) : base()
        {
            if (bytes.Length > 0)
            {
                // Records from other device types begin at offset 4. MARS60 records begin at 17,
                // thirteen bytes later.
                int Index = 4;

                // MARS60 IC has additional data
                if (devType == eDevType.MARS60)
                {
                    Index = 17;
                }

                nVersion = GetNextInt16(bytes, ref Index);
                nTyp = GetNextInt16(bytes, ref Index);
                nConnect = GetNextInt16(bytes, ref Index);
                nShaft = GetNextInt16(bytes, ref Index);
                fA = GetNextFloat(bytes, ref Index);
                fM = GetNextFloat(bytes, ref Index);
                fGap = GetNextFloat(bytes, ref Index);
                fI = GetNextFloat(bytes, ref Index);
                fCompliance = GetNextFloat(bytes, ref Index);
                fRi1 = GetNextFloat(bytes, ref Index);
                fRa1 = GetNextFloat(bytes, ref Index);
                fRi2 = GetNextFloat(bytes, ref Index);
                fRa2 = GetNextFloat(bytes, ref Index);
                fAngle = GetNextFloat(bytes, ref Index);
                fHeight = GetNextFloat(bytes, ref Index);
                fDmp = GetNextFloat(bytes, ref Index);
                fVolume = GetNextFloat(bytes, ref Index);
                fLength = GetNextFloat(bytes, ref Index);
                fWidth = GetNextFloat(bytes, ref Index);
                fThickness = GetNextFloat(bytes, ref Index);
                nEdit = GetNextInt16(bytes, ref Index);
                nDummy = GetNextInt16(bytes, ref Index);
                fxyz = GetNextFloat(bytes, ref Index);
                // The widths 40 and 20 match the widths StringToBa pads to in ToByteArray, so the
                // read and write layouts line up.
                szName = GetNextString(bytes, ref Index, 40);
                szSerNum = GetNextString(bytes, ref Index, 20);
                fDummy = GetNextFloat(bytes, ref Index);
                fMinFillHeight = GetNextFloat(bytes, ref Index);
                fMaxFillHeight = GetNextFloat(bytes, ref Index);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// BinaryWriter writes little-endian, two bytes per short and four per float, and adds no
        /// length prefix to byte arrays. The frame is therefore 5 header bytes, 152 field bytes and
        /// a 4-byte trailer: 161 bytes in all.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var ms = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(ms))
                {
                    // S_WS
                    binaryWriter.Write(Encoding.UTF8.GetBytes("S_WS "));
                    binaryWriter.Write(nVersion);
                    binaryWriter.Write(nTyp);
                    binaryWriter.Write(nConnect);
                    binaryWriter.Write(nShaft);
                    binaryWriter.Write(fA);
                    binaryWriter.Write(fM);
                    binaryWriter.Write(fGap);
                    binaryWriter.Write(fI);
                    binaryWriter.Write(fCompliance);
                    binaryWriter.Write(fRi1);
                    binaryWriter.Write(fRa1);
                    binaryWriter.Write(fRi2);
                    binaryWriter.Write(fRa2);
                    binaryWriter.Write(fAngle);
                    binaryWriter.Write(fHeight);
                    binaryWriter.Write(fDmp);
                    binaryWriter.Write(fVolume);
                    binaryWriter.Write(fLength);
                    binaryWriter.Write(fWidth);
                    binaryWriter.Write(fThickness);
                    binaryWriter.Write(nEdit);
                    binaryWriter.Write(nDummy);
                    binaryWriter.Write(fxyz);
                    binaryWriter.Write(StringToBa(szName, 40));
                    binaryWriter.Write(StringToBa(szSerNum, 20));
                    binaryWriter.Write(fDummy);
                    binaryWriter.Write(fMinFillHeight);
                    binaryWriter.Write(fMaxFillHeight);
                    // The literal binds to the int overload, so the trailer is the four bytes 0D
                    // 00 00 00.
                    binaryWriter.Write(13);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Encodes str as UTF-16 and drops every zero byte, so ASCII gives one byte per character:
        /// "AB" becomes 41 42. Zeros pad the rest up to Size. Longer input is cut to Size, and a null
        /// str throws.
        /// </summary>
        public byte[] StringToBa(string str, int Size)
        {
            // Encoding.Unicode is little-endian UTF-16, so a character above U+00FF keeps both of
            // its nonzero bytes. For example, U+4E2D contributes 2D 4E and takes two of the Size
            // slots.
            List<byte> lst = Encoding.Unicode.GetBytes(str).Where(s => s != 0).Take(Size).ToList();

            // Take(Size) caps the list at Size, so this value is never negative and the result is
            // exactly Size bytes. For example, a 50-character name at Size 40 needs no padding.
            var remainingBytes = Size - lst.Count;
            for (int i = 0; i < remainingBytes; i++)
            {
                lst.Add(0x00);
            }

            return lst.ToArray();
        }

        #endregion
    }
}
