using System;

namespace Evrafen.Rf
{
    /// <summary>
    /// Public fields hold both the settings and the live state, with no locking, so readers on
    /// other threads may see a half-updated set.
    /// </summary>
    public class Transmitter
    {
        public bool Installed;     //Is installed 
        public bool On;         //On/Off
        public bool ReversePowerWarning; //Reverse power warning
        public bool SynthLock;  //Synthisizer locked
        public bool PowerLoopLock;  //Power loop locked
        public double Temperature;  //Tx temperature
        public double Current;  //Tx power-amp current
        public byte BandType;   //High/low band type 0=Low Band 1=High Band
        public bool ValidCal;   //Tx calibrated?
        public bool VCO;        //VCO selected
        public bool PA;         //PA selected
        private byte _Bands;
        public TxBand[] Band;   //Array of bands
        public ulong Hertz;     //Hz
        public ulong HertzStep; //Hz step size
        public short PowerLevel;    //adc/adu
        public short PowerStep;     //adc/adu
        public string FirmwareVersion = "";
        public byte ModulationType;
        public TxStatus Status = new TxStatus();

        public byte Bands
        {
            get
            {
                return _Bands;
            }
            set
            {
                // Setting the count always discards the existing Band array and builds fresh
                // bands, so any band data loaded earlier is lost. A count of zero leaves an empty
                // array, not null.
                _Bands = value;
                // Band is sized here and nowhere else in this class, so Band stays null until
                // Bands is assigned.
                Band = new TxBand[_Bands];
                for (int b = 0; b < _Bands; b++)
                {
                    Band[b] = new TxBand();
                }
            }
        }
        public static TxCalTable CreateCalTable()
        {
            TxCalTable table = new TxCalTable();
            table.Frequency = 0;
            // The 20 entries are left null; callers must fill each slot before reading it.
            table.Entry = new TxCalEntry[20];
            return table;
        }
    }

    public class TxBand
    {
        /// <summary>
        /// SynthWord is sized from this constant, so changing it changes every band's word count.
        /// </summary>
        public const int SYNTHWORDS = 5;  //Five synthesizer words
        public ulong HertzMin;    //minimum hertz
        public ulong HertzMax;    //maximum hertz
        public ulong HertzCompare;    //comparison clock frequency
        public short PowerMin;    //min start power
        public short PowerMax;    //max start power
        public uint Modulus;  //frequency resolution
        public ushort StartTable; //starting index in cal table
        public ushort TableCount; //number of table entries
        public ushort ControlBits;    
        public byte BandType;
        public byte SynthType;    //Synth type code
        public ushort SynthDataMask; //DATA bitmask
        public ushort SynthClockMask;    //SCK bitmask
        public ushort SynthSelectMask;   //SEL bitmask
        public uint[] SynthWord = new uint[SYNTHWORDS];   //Synthesizer words

        public TxBand()
        {
            // A new uint array is already all zero, so this loop changes nothing.
            for (int w = 0; w < SYNTHWORDS; w++)
            {
                SynthWord[w] = 0;
            }
        }
    }

    public class TxStatus
    {
        public bool Valid;
        public bool On;
        public bool ReversePowerWarn;
        public bool SynthUnlocked;
        public bool PowerUnlocked;
        public double Celsius;
        public double PaAmperes;
    }

    public class TxCalTable
    {
        public ulong Frequency;
        public TxCalEntry[] Entry;
    }

    public class TxCalEntry
    {
        public short Power;
        public ushort Adc;
    }


}
