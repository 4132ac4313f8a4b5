/*
 * Tests two helpers without a device: the frame parser, which packs records and reassembles them
 * when fed in pieces, and clipping a 64-bit value into a fixed number of bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrafen;
using Evrafen.Connection;
using Xunit;

namespace Tortoise.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ParserJoinsSplitFramesAndDropsBadChecks()
        {
            EVRAFENParser parser = new EVRAFENParser();
            byte[] frame = parser.Pack(new byte[] { 0x05, 1, 2, 3, 0 }, 5);
            // Frame layout is 0x02, length 5, the ID, three data bytes, then the XOR of the ID and
            // data: 0x05^1^2^3 = 0x05.
            Assert.Equal(new byte[] { 0x02, 5, 0x05, 1, 2, 3, 0x05 ^ 1 ^ 2 ^ 3 }, frame);
            byte[] bad = (byte[])frame.Clone();
            bad[6] ^= 0xFF;
            // Two junk bytes, then the frame with the flipped checksum, then the good frame, for
            // 16 bytes in total.
            byte[] line = new byte[] { 0x7F, 0x00 }.Concat(bad).Concat(frame).ToArray();

            List<RecordEventArgs> records = new List<RecordEventArgs>();
            // The 5 bytes fed here cover the junk and the start of the bad frame. The next 8
            // finish it and cover half of the good frame, so the parser must keep partial frames
            // across calls.
            records.AddRange(parser.Parse(line.Take(5).ToArray(), 5));
            Assert.Empty(records);
            records.AddRange(parser.Parse(line.Skip(5).Take(8).ToArray(), 8));
            records.AddRange(parser.Parse(line.Skip(13).ToArray(), line.Length - 13));
            RecordEventArgs record = Assert.Single(records);
            Assert.Equal(0x05, record.ID);
            // Length counts the data bytes only.
            Assert.Equal(3U, record.Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, record.Data);
        }

        [Fact]
        public void ClipUInt64ClipsToTheBytesGiven()
        {
            byte[] b = new byte[7];
            // Writes 5 bytes from offset 1, least significant first, so b[1] gets 0x9A.
            Toolbox.ClipUInt64(0x123456789A, ref b, 1, 5);
            Assert.Equal(0x123456789AUL, Toolbox.ToUInt64(b, 1, 5));
            Assert.Equal(0x9A, b[1]);
            // 1<<40 needs six bytes, so it saturates to five 0xFF bytes, while b[0] and b[6] stay
            // zero.
            Toolbox.ClipUInt64(1UL << 40, ref b, 1, 5);
            Assert.Equal(new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0 }, b);
        }
    }
}
