/*
 * Builds device replies by hand with BinaryWriter, BitConverter and LINQ concatenation, then
 * checks that the LibENET data classes read each field from the expected offset. Each test lays
 * out its payload field by field, and the byte counts asserted along the way fix the layout before
 * any parsing is checked. The SensData case round-trips a command built by ToByteArray. The
 * BR_Data case compares the MARS layout with a shorter one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LibENET;

namespace Tests
{
    /// <summary>
    /// The reply layouts that ENET hands to the test cases, read through the data classes.
    /// </summary>
    public class ReplyLayoutTests
    {
        /// <summary>
        /// Packs each float as four bytes in the machine's byte order and joins them, so n values
        /// give 4n bytes.
        /// </summary>
        static byte[] Floats(params float[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// The reply header length depends on the device: 4 leading bytes for MARS and 17 for
        /// MARS60.
        /// </summary>
        [Theory]
        [InlineData(eDevType.MARS, 4)]
        [InlineData(eDevType.MARS60, 17)]
        public void SensData_WrittenWithToByteArray_ReadsBackAfterTheReplyHeader(eDevType devType, int header)
        {
            var sens = new SensData { nVersion = 3, nTyp = 7, fGap = 0.001f, fI = 1.5e-5f, szName = "PP25+1", szSerNum = "SN12345", fMaxFillHeight = 42.5f };

            byte[] cmd = sens.ToByteArray();

            Assert.Equal("S_WS ", Encoding.ASCII.GetString(cmd, 0, 5));
            Assert.Equal(new byte[] { 13, 0, 0, 0 }, cmd.Skip(cmd.Length - 4));
            // Drops the five-byte command prefix, takes the next 152 bytes, which leaves out the
            // trailing four, and puts zeroed header bytes of the device's length in front.
            byte[] reply = new byte[header].Concat(cmd.Skip(5).Take(152)).ToArray();
            var read = new SensData(reply, devType);
            Assert.Equal(3, read.nVersion);
            Assert.Equal(7, read.nTyp);
            Assert.Equal(0.001f, read.fGap);
            Assert.Equal(1.5e-5f, read.fI);
            Assert.Equal("PP25+1", read.szName);
            Assert.Equal("SN12345", read.szSerNum);
            Assert.Equal(42.5f, read.fMaxFillHeight);
        }

        [Fact]
        public void BR_Data_MarsHasTheUpperTemperatureSlot_OthersNot()
        {
            var head = new MemoryStream();
            var w = new BinaryWriter(head);
            // The common header is two shorts, an int and two floats, 16 bytes in all.
            w.Write((short)2); w.Write((short)1); w.Write(77); w.Write(12.5f); w.Write(25f);
            byte[] status = BitConverter.GetBytes((short)5).Concat(BitConverter.GetBytes((short)6)).ToArray();

            // The MARS reply is 16 header bytes, seven floats starting with the upper temperature,
            // four status bytes and nine floats, 84 bytes in all. The other layout lacks the upper
            // temperature and five of the trailing floats, so it is 16 + 24 + 4 + 16 = 60 bytes.
            byte[] mars = head.ToArray().Concat(Floats(30f, 1e-4f, 0.1f, 6.2f, 0.5f, 0.001f, 28f)).Concat(status)
                .Concat(Floats(3.5f, 24f, 26f, 27f, 2e-4f, 1f, 2f, 25.5f, 40f)).ToArray();
            byte[] other = head.ToArray().Concat(Floats(1e-4f, 0.1f, 6.2f, 0.5f, 0.001f, 28f)).Concat(status)
                .Concat(Floats(1f, 2f, 25.5f, 40f)).ToArray();
            Assert.Equal(84, mars.Length);
            Assert.Equal(60, other.Length);

            var m = new BR_Data(mars, eDevType.MARS);
            var v = new BR_Data(other, eDevType.VTIQ);

            foreach (var b in new[] { m, v })
            {
                Assert.Equal(2, b.nMode);
                Assert.Equal(1, b.nStatus);
                Assert.Equal(77, b.lQ);
                Assert.Equal(12.5f, b.fZeit);
                Assert.Equal(1e-4f, b.fMoment);
                Assert.Equal(0.5f, b.fOmega);
                Assert.Equal(28f, b.fMotorTemp);
                Assert.Equal(6, b.nAxStatus);
                Assert.Equal(40f, b.fTempSet);
            }
            // Only the MARS reply fills these fields. On VTIQ, the fields missing from the shorter
            // layout stay zero.
            Assert.Equal(30f, m.fUpperTemp);
            Assert.Equal(26f, m.fT1Fn);
            Assert.Equal(27f, m.fT2Fn);
            Assert.Equal(0f, v.fT1Fn);
            Assert.Equal(0f, v.fFn);
        }

        [Fact]
        public void PreShearResults_ReadsABlockOfOneWholeRecord()
        {
            // One record is two ints and then three floats, 20 bytes. fTau_end is the second
            // float.
            byte[] record = BitConverter.GetBytes(1).Concat(BitConverter.GetBytes(3)).Concat(Floats(2f, 1.5f, 0.25f)).ToArray();

            Assert.Equal(1.5f, Assert.Single(new PreShearResults(record).PreShears).fTau_end);
        }

        [Fact]
        public void TouchData_ReadsCountThenSevenValuesATouch_TimesFromTheFirst()
        {
            // The count 2 is followed by one value outside any touch, then seven values per touch:
            // X, Y, event type, one more value, hour, minute, second. The second touch is 10:01:00
            // and the first is 10:00:05, so T_in_Sec is 60 - 5 = 55.
            ushort[] values = { 2, 9, 100, 200, 1, 1, 10, 0, 5, 110, 210, 2, 1, 10, 1, 0 };
            byte[] bytes = values.SelectMany(BitConverter.GetBytes).ToArray();

            var touches = TouchData.BytesToTouchData(bytes);

            Assert.Equal(2, touches.Count);
            Assert.Equal(110, touches[1].X);
            Assert.Equal(210, touches[1].Y);
            Assert.Equal(2, touches[1].EvType);
            Assert.Equal("10:01:00", touches[1].Time);
            Assert.Equal(0, touches[0].T_in_Sec);
            Assert.Equal(55, touches[1].T_in_Sec);
        }

        [Fact]
        public void TemperatureBlocks_ReadZonesAndExchangersInOrder()
        {
            // The position decides the field: the first float is ZH1's temperature, the fourth is
            // WT2's, the fifth is ZH1's set point and the seventh is ZH1's raw value.
            var all = new ReadAllTempData(Floats(21f, 22f, 23f, 24f, 25f, 1f, 21.5f));
            Assert.Equal(21f, all.ZH1_fTemp);
            Assert.Equal(24f, all.WT2_fTemp);
            Assert.Equal(25f, all.ZH1_fTsoll);
            Assert.Equal(21.5f, all.ZH1_fRaw);

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Each zone block is 9 floats, 2 ints, 7 floats, 6 ints and 5 floats, 116 bytes, so
            // two zones make 232. A block holds a heating zone followed by its exchanger, whose
            // temperature is the first of the last five floats.
            for (int zone = 1; zone <= 2; zone++)
            {
                foreach (float f in new[] { 10f * zone, 0, 0, 0, 0, 0, 0, 0.5f, 0 }) w.Write(f);
                w.Write(zone);
                w.Write(0);
                foreach (float f in new[] { 0, 0, 2f, 0, 0, 0, 0 }) w.Write(f);
                for (int i = 0; i < 6; i++) w.Write(i == 0 ? 3 * zone : 0);
                foreach (float f in new[] { 100f * zone, 0, 0, 0, 0 }) w.Write(f);
            }
            Assert.Equal(232, ms.Length);

            var detail = new TempDetailBinData(ms.ToArray());

            Assert.Equal(10f, detail.ZH1.fTemp);
            Assert.Equal(1, detail.ZH1.nRegelung);
            Assert.Equal(24f, detail.ZH1.fPower);
            Assert.Equal(100f, detail.WT1.fTemp);
            Assert.Equal(20f, detail.ZH2.fTemp);
            Assert.Equal(2, detail.ZH2.nRegelung);
            // The first of the six ints, 3 * zone, is read as the short-circuit error count, so
            // zone 2 gives 6.
            Assert.Equal(6f, detail.ZH2.nErrCntShortCircuit);
            Assert.Equal(200f, detail.WT2.fTemp);
        }
    }
}
