/*
 * Decodes fB, fA and fR2 followed by three interleaved Phi/M sample pairs, 36 bytes in all. It
 * then derives the two end points of the line M = fB·Phi + fA at the first and last Phi. It also
 * holds helpers that turn raw bytes into floats and a string into a fixed-size zero-padded byte
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LibENET
{
    public class InertiaData : TC_Base
    {
        public float fB;
        public float fA;
        public float fR2;
        public List<double> Phi = new List<double>();
        public List<double> M = new List<double>();
        public List<double> Mcalc = new List<double>();
        public List<double> Phicalc = new List<double>();
        
        public InertiaData()
        {

        }
        public InertiaData(byte[] bytes)
        {
            if (bytes.Length == 0) return;
            int CurIndex = 0;
            fB = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            fA = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            fR2 = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
            for (int i = 0; i < 3; i++)
            {
                Phi.Add(ENET_PARSER.GetNextFloat(bytes, ref CurIndex));
                M.Add(ENET_PARSER.GetNextFloat(bytes, ref CurIndex));
            }
            Phicalc.Add(Phi.First());
            Phicalc.Add(Phi.Last());
            // Example: fB = 2, fA = 1 and Phi = [0.5, 1.0, 1.5] give Phicalc = [0.5, 1.5] and
            // Mcalc = [2, 4].
            Mcalc.Add(Phi.First() * fB + fA);
            Mcalc.Add(Phi.Last() * fB + fA);

        }
        public static float[] ToFloatArray(byte[] array)
        {
            // Trailing bytes that do not fill a float are dropped, so 10 bytes give two floats.
            float[] floatArray = new float[array.Length / 4];

            for (int i = 0; i < floatArray.Length; i++)
            {
                floatArray[i] = BitConverter.ToSingle(array, i * 4);
            }

            return floatArray;
        }

        public byte[] StringToBa(string str, int Size)
        {
            // The string is encoded as UTF-16 with every zero byte removed, so "AB" becomes 41 42.
            // Padding then brings it up to Size, but a longer result is not truncated.
            List<byte> t = Encoding.Unicode.GetBytes(str).Where(s => s != 0).ToList();

            int need = Size - t.Count;

            for (int i = 0; i < need; i++)
            {
                t.Add(0);
            }

            return t.ToArray();
        }
    }
}
