using System;

namespace Evrafen.Connection
{
    /// <summary>
    /// A byte link that Portal reads and writes. Read returns -1 when nothing is queued.
    /// </summary>
    public interface IConnection
    {
        bool Open(UInt32 devnum);
        void Close();
        int Read(ref byte[] buffer, UInt32 maxlen);
        int Write(byte[] buffer, UInt32 length);
    }
}
