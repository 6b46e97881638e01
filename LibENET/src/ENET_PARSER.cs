/*
 * Static readers decode one value at a caller-held offset in a byte array and advance that offset
 * past it, so record constructors can read packed fields in sequence with one shared index.
 * Numbers are decoded in the machine's byte order.
 */
using System;
using System.Linq;
using System.Text;

namespace LibENET
{
    public class ENET_PARSER
    {
        public static short GetNextInt16(byte[] bytes, ref int CurIndex)
        {
            // With fewer than two bytes left, Take yields a short array and BitConverter throws
            // before CurIndex moves.
            short val = BitConverter.ToInt16(bytes.Skip(CurIndex).Take(2).ToArray(), 0);
            CurIndex += 2;
            return val;
        }

        public static UInt16 GetNextUInt16(byte[] bytes, ref int CurIndex)
        {
            UInt16 val = BitConverter.ToUInt16(bytes.Skip(CurIndex).Take(2).ToArray(), 0);
            CurIndex += 2;
            return val;
        }
        public static UInt32 GetNextUInt32(byte[] bytes, ref int CurIndex)
        {
            UInt32 val = BitConverter.ToUInt32(bytes.Skip(CurIndex).Take(4).ToArray(), 0);
            CurIndex += 4;
            return val;
        }
        public static int GetNextInt32(byte[] bytes, ref int CurIndex)
        {
            int val = BitConverter.ToInt32(bytes.Skip(CurIndex).Take(4).ToArray(), 0);
            CurIndex += 4;
            return val;
        }

        public static float GetNextFloat(byte[] bytes, ref int CurIndex)
        {
            float val = BitConverter.ToSingle(bytes.Skip(CurIndex).Take(4).ToArray(), 0);
            CurIndex += 4;
            return val;
        }

        public static string GetNextString(byte[] bytes, ref int CurIndex, int charSize)
        {
            // Latin1 maps each byte to one char, so charSize counts both bytes and characters.
            // Every NUL is dropped, not only trailing padding.
            string val = System.Text.Encoding.Latin1.GetString(bytes, CurIndex, charSize).Replace("\0", "");
            CurIndex += charSize;
            return val;
        }
    }
}
