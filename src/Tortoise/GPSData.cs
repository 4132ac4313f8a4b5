using System;
using System.Text;

namespace Tortoise
{
    /// <summary>
    /// The latest GPS report, kept as the NMEA text the device sends.
    /// </summary>
    public class GPSData
    {
        public string Sentence = "";

        public void Load(byte[] data, uint length)
        {
            Sentence = Encoding.ASCII.GetString(data, 0, (int)length);
            Sentence = Evrafen.Toolbox.CleanString(Sentence);
        }
    }
}
