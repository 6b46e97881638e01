/*
 * Splits a byte array into 20-byte records of two integers and three floats. It keeps each record
 * whose fTau_end is positive.
 */
using System.Collections.Generic;

namespace LibENET
{
    public class PreShearResults
    {
        public List<PreShearPointSubCycle> PreShears = new List<PreShearPointSubCycle>();

        public PreShearResults() { }
        public PreShearResults(byte[] bytes)
        {
            int CurIndex = 0;
            if (bytes.Length == 0) return;

            
            // Loops while a whole 20-byte record remains past CurIndex.
            while (CurIndex <= bytes.Length-20)
            {
                PreShearPointSubCycle p = new PreShearPointSubCycle();
                p.nPoint = ENET_PARSER.GetNextInt32(bytes, ref CurIndex);
                p.nSubCycleCnt = ENET_PARSER.GetNextInt32(bytes, ref CurIndex);
                p.fTau_max = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
                p.fTau_end = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
                p.fDetTime = ENET_PARSER.GetNextFloat(bytes, ref CurIndex);
                
                //nur wenn er Wert ist den aufnehmen
                if(p.fTau_end > 0)
                {
                    PreShears.Add(p);
                }
                
            }

        }
    }
}
