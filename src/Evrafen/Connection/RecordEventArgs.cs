using System;

namespace Evrafen.Connection
{
    public delegate void RecordEventHandler(object sender, RecordEventArgs e);

    /// <summary>
    /// One received record: its id, and Data holding the Length bytes between the id and the
    /// check byte.
    /// </summary>
    public class RecordEventArgs : EventArgs
    {
        public int ID;
        public byte[] Data;
        public uint Length;
    }
}
