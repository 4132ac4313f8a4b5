/*
 * Connect opens the connection before starting the reader thread. Write packs each record with the
 * shared parser and sends the frame. Close clears Running, waits for the thread, and only then
 * closes the connection. NewRecord handlers therefore run on the reader thread, not on the
 * caller's.
 */
using System;
using System.Threading;

namespace Evrafen.Connection
{
    /// <summary>
    /// Joins a parser to a connection: a background thread reads the connection, parses what
    /// arrives and raises NewRecord for each record.
    /// </summary>
    public class Portal
    {
        public event RecordEventHandler NewRecord;
        private EVRAFENParser Parser;
        private IConnection Connection;
        private Thread Reader;
        /// <summary>
        /// Close sets this on the caller's thread and ReadLoop reads it on each pass; volatile
        /// makes the loop see the change.
        /// </summary>
        private volatile bool Running;

        public Portal(EVRAFENParser parser, IConnection connection)
        {
            Parser = parser;
            Connection = connection;
        }

        public bool Connect(uint device)
        {
            // On failure no thread is started, so a later Close finds Reader null and skips the
            // join.
            if (!Connection.Open(device))
                return false;
            Running = true;
            Reader = new Thread(ReadLoop);
            // As a background thread, a reader that is still running does not keep the process
            // alive.
            Reader.IsBackground = true;
            Reader.Start();
            return true;
        }

        public void Write(byte[] record, uint length)
        {
            byte[] frame = Parser.Pack(record, length);
            Connection.Write(frame, (uint)frame.Length);
        }

        public void Close()
        {
            Running = false;
            if (Reader != null)
            {
                // Joining first lets ReadLoop finish its last Read before the connection is closed
                // under it.
                Reader.Join();
            }
            Reader = null;
            Connection.Close();
        }

        private void ReadLoop()
        {
            // Reusing one buffer is fine because the parser keeps a partial frame between calls.
            byte[] buffer = new byte[256];
            while (Running)
            {
                int count = Connection.Read(ref buffer, 256);
                if (count < 0)
                {
                    // Nothing queued (or a driver error, which Read reports the same way).
                    Thread.Sleep(1);
                    continue;
                }
                foreach (RecordEventArgs record in Parser.Parse(buffer, count))
                {
                    // The local copy keeps a handler that unsubscribes between the check and the
                    // call from causing a null call.
                    RecordEventHandler handler = NewRecord;
                    if (handler != null)
                    {
                        handler(this, record);
                    }
                }
            }
        }
    }
}
