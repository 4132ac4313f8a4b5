using System;
using System.Collections.Generic;

namespace Evrafen.Connection
{
    /// <summary>
    /// Frames records on the line, the same both ways: 0x02, N, then N record bytes, which are the
    /// id, the data and a check byte, the XOR of the id and the data.
    /// </summary>
    public class EVRAFENParser
    {
        public const byte STX = 0x02;
        private byte[] Frame;
        private int Expected = -1;  // -1 while hunting for STX, 0 while waiting for N
        private int Received;

        /// <summary>
        /// The record's last byte is the check slot: it is filled here, not taken from the record.
        /// </summary>
        public byte[] Pack(byte[] record, uint length)
        {
            byte[] b = new byte[length + 2];
            b[0] = STX;
            b[1] = (byte)length;
            Buffer.BlockCopy(record, 0, b, 2, (int)length - 1);
            byte check = 0;
            for (int i = 0; i < length - 1; i++)
            {
                check ^= record[i];
            }
            b[length + 1] = check;
            return b;
        }

        /// <summary>
        /// Returns the records completed by these bytes; a partial frame is kept for the next call.
        /// Bytes before an STX are skipped and a frame whose check is wrong is dropped.
        /// </summary>
        public List<RecordEventArgs> Parse(byte[] buffer, int count)
        {
            List<RecordEventArgs> records = new List<RecordEventArgs>();
            for (int i = 0; i < count; i++)
            {
                byte b = buffer[i];
                if (Expected == -1)
                {
                    if (b == STX) { Expected = 0; }
                }
                else if (Expected == 0)
                {
                    // A record holds at least its id and check byte.
                    if (b < 2) { Expected = -1; continue; }
                    Expected = b;
                    Frame = new byte[b];
                    Received = 0;
                }
                else
                {
                    Frame[Received++] = b;
                    if (Received == Expected)
                    {
                        Expected = -1;
                        RecordEventArgs record = Check(Frame);
                        if (record != null) { records.Add(record); }
                    }
                }
            }
            return records;
        }

        private RecordEventArgs Check(byte[] frame)
        {
            byte check = 0;
            for (int i = 0; i < frame.Length - 1; i++)
            {
                check ^= frame[i];
            }
            if (check != frame[frame.Length - 1]) { return null; }
            RecordEventArgs record = new RecordEventArgs();
            record.ID = frame[0];
            record.Length = (uint)frame.Length - 2;
            record.Data = new byte[record.Length];
            Buffer.BlockCopy(frame, 1, record.Data, 0, (int)record.Length);
            return record;
        }
    }
}
