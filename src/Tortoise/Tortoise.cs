/*
 * Drives a device with two RF transmitters over a USB serial link. It sends byte-coded commands
 * and caches the values it decodes from the replies. Each request goes through one of three frame
 * builders: Command talks to the device itself, TxCommand wraps a transmitter command in a
 * pass-through frame addressed by TxNum, and ModCommand nests a modulation command one level
 * deeper. Each builder records the reply code it expects, resets a ManualResetEvent, writes the
 * frame and blocks for up to two seconds. Replies arrive through Port_NewRecord and are peeled
 * layer by layer by ProcessRecord, ProcessPassThrough and ProcessModPassThrough. Store methods
 * fill fields from them, and the matching event is set so the blocked getter can return the cached
 * field.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Tortoise
{
    /// <summary>
    /// All protocol state lives in plain fields shared by the request methods and the record
    /// handler. Each layer keeps one expected-reply id and one event, and each decoded value has a
    /// single cache field. So only one request per layer should be outstanding at a time: a second
    /// send overwrites the id and resets the event the first one is waiting on.
    /// </summary>
    public class Tortoise
    {
        // device command constants
        public const byte cmdGetFirmwareVersion = 0x01;
        public const byte cmdGetSerialNumber = 0x02;
        public const byte cmdGetNumXmitters = 0x04;
        public const byte cmdGetFrequencyRange = 0x05;
        public const byte cmdGetPowerRange = 0x06;
        public const byte cmdGetGlobalPowerRange = 0x07;
        public const byte cmdGetModulationType = 0x08;
        public const byte cmdSetXmitParms = 0x09;
        public const byte cmdGetXmitParms = 0x0A;
        public const byte cmdSetXmit = 0x0B;
        public const byte cmdGetStatus = 0x0C;
        public const byte cmdGetMiscSettings = 0x0D;
        public const byte cmdSetMiscSettings = 0x0E;
        public const byte cmdGpsReporting = 0x0F;
        /// <summary>
        /// rspGpsReport appears only as an incoming record id routed to StoreGpsData. No method
        /// here sends it; reporting is switched on and off with cmdGpsReporting.
        /// </summary>
        public const byte rspGpsReport = 0x10;

        /// <summary>
        /// cmdPassThrough is the first byte of every TxCommand and ModCommand frame. It is also the
        /// record id that ProcessRecord hands to ProcessPassThrough.
        /// </summary>
        public const byte cmdWriteSerialNumber = 0xF0;
        public const byte cmdPassThrough = 0xF1;
        // transmitter command constants
        public const byte cmdTxGetFirmwareVersion = 0x01;
        public const byte cmdTxGetStatus = 0x04;
        public const byte cmdTxSetRfFrequency = 0x05;
        public const byte cmdTxGetRfFrequency = 0x06;
        public const byte cmdTxSetRfOutput = 0x07;
        public const byte cmdTxGetGeneralInfo = 0x08;
        public const byte cmdTxGetBandInfo = 0x09;
        public const byte cmdTxGetModulationType = 0x0A;
        public const byte cmdTxGetPowerRange = 0x0B;

        /// <summary>
        /// As the inner code of a pass-through frame, this value marks a further nested modulation
        /// command. ProcessPassThrough routes replies carrying it to ProcessModPassThrough.
        /// </summary>
        public const byte cmdTxModPassThrough = 0x0C;

        // Level 1 PA setting
        public const byte cmdTxSetRfOutputByAdc = 0x10;

        // calibration commands
        public const byte cmdTxCalUnlock = 0xA0;
        public const byte cmdTxCalSetValid = 0xA1;
        public const byte cmdTxCalGetValid = 0xA2;
        public const byte cmdTxCalSetFrequencyStep = 0xA3;
        public const byte cmdTxCalGetFrequencyStep = 0xA4;
        public const byte cmdTxCalSetPowerStep = 0xA5;
        public const byte cmdTxCalGetPowerStep = 0xA6;
        public const byte cmdTxCalSetNumberOfBands = 0xA7;
        public const byte cmdTxCalGetNumberOfBands = 0xA8;
        public const byte cmdTxCalSetStartFrequency = 0xA9;
        public const byte cmdTxCalGetStartFrequency = 0xAA;
        public const byte cmdTxCalSetEndFrequency = 0xAB;
        public const byte cmdTxCalGetEndFrequency = 0xAC;
        public const byte cmdTxCalSetCompareFrequency = 0xAD;
        public const byte cmdTxCalGetCompareFrequency = 0xAE;
        public const byte cmdTxCalSetMaxPower = 0xAF;
        public const byte cmdTxCalGetMaxPower = 0xB0;
        public const byte cmdTxCalSetMinPower = 0xB1;
        public const byte cmdTxCalGetMinPower = 0xB2;
        public const byte cmdTxCalSetStartTable = 0xB3;
        public const byte cmdTxCalGetStartTable = 0xB4;
        public const byte cmdTxCalSetNumberOfTables = 0xB5;
        public const byte cmdTxCalGetNumberOfTables = 0xB6;
        public const byte cmdTxCalSetControlBits = 0xB7;
        public const byte cmdTxCalGetControlBits = 0xB8;
        public const byte cmdTxCalSetModulus = 0xB9;
        public const byte cmdTxCalGetModulus = 0xBA;
        public const byte cmdTxCalSetSynthType = 0xBB;
        public const byte cmdTxCalGetSynthType = 0xBC;
        public const byte cmdTxCalSetSynthDataMask = 0xBD;
        public const byte cmdTxCalGetSynthDataMask = 0xBE;
        public const byte cmdTxCalSetSynthClockMask = 0xBF;
        public const byte cmdTxCalGetSynthClockMask = 0xC0;
        public const byte cmdTxCalSetSynthSelectMask = 0xC1;
        public const byte cmdTxCalGetSynthSelectMask = 0xC2;
        public const byte cmdTxCalSetSynthWord = 0xC3;
        public const byte cmdTxCalGetSynthWord = 0xC4;
        public const byte cmdTxCalSetTableFrequency = 0xC5;
        public const byte cmdTxCalGetTableFrequency = 0xC6;
        public const byte cmdTxCalSetTableNEntries = 0xC7;
        public const byte cmdTxCalGetTableNEntries = 0xC8;
        public const byte cmdTxCalSetTableEntryPower = 0xC9;
        public const byte cmdTxCalGetTableEntryPower = 0xCA;
        public const byte cmdTxCalSetTableEntryAdc = 0xCB;
        public const byte cmdTxCalGetTableEntryAdc = 0xCC;
        public const byte cmdTxCalSetBandType = 0xCD;
        public const byte cmdTxCalGetBandType = 0xCE;
        public const byte cmdTxCalSetTableReverse = 0xCF;
        public const byte cmdTxCalGetTableReverse = 0xD0;


        // misc tx commands
        public const byte cmdTxGetLastReverse = 0xD1;
        // modulation commands
        public const byte MODE_IDLE = 0x00;
        // modulation command by type
        public const byte MT_NONE = 0x00;
        /// <summary>
        /// ProcessModPassThrough compares CurrentModType with these values to choose a decoder.
        /// MT_NONE and MT_NAVY have no decoder there.
        /// </summary>
        public const byte MT_NAVY = 0x01;
        public const byte MT_LTE = 0x02;
        public const byte MT_UMTS = 0x03;
        public const byte MT_CDMA = 0x04;
        // modulation package command code definitions
        public const byte cmdModGetFirmwareVersion = 0x01;
        public const byte cmdModGetSerialNumber = 0x02;
        public const byte cmdModGetType = 0x03;
        public const byte cmdModSetOutput = 0x04;
        public const byte cmdModGetDescription = 0x05;
        // modulation package command code LTE definitions
        public const byte cmdLteGetBandwidth = 0x10;
        public const byte cmdLteSetBandwidth = 0x11;
        public const byte cmdLteGetFDD = 0x12;
        public const byte cmdLteSetFDD = 0x13;
        public const byte cmdLteGetExtendedCP = 0x14;
        public const byte cmdLteSetExtendedCP = 0x15;
        public const byte cmdLteGetDataModType = 0x16;
        public const byte cmdLteSetDataModType = 0x17;
        public const byte cmdLteGetTDDConfigNum = 0x1A;
        public const byte cmdLteSetTDDConfigNum = 0x1B;
        public const byte cmdLteGetSpecSubCfg = 0x1C;
        public const byte cmdLteSetSpecSubCfg = 0x1D;
        public const byte cmdLteGetNID = 0x1E;
        public const byte cmdLteSetNID = 0x1F;
        public const byte cmdLteCreateData = 0x20;
        // modulation package command code UMTS defintions
        public const byte cmdUmtsGetScramCodeGroup = 0x10;
        public const byte cmdUmtsSetScramCodeGroup = 0x11;
        public const byte cmdUmtsGetPrimaryScramCode = 0x12;
        public const byte cmdUmtsSetPrimaryScramCode = 0x13;
        public const byte cmdUmtsGetPcpiGain = 0x14;
        public const byte cmdUmtsSetPcpiGain = 0x15;
        public const byte cmdUmtsGetScpiGain = 0x16;
        public const byte cmdUmtsSetScpiGain = 0x17;
        public const byte cmdUmtsGetPccpGain = 0x18;
        public const byte cmdUmtsSetPccpGain = 0x19;
        public const byte cmdUmtsGetDpdGain = 0x1A;
        public const byte cmdUmtsSetDpdGain = 0x1B;
        public const byte cmdUmtsGetPsGain = 0x1C;
        public const byte cmdUmtsSetPsGain = 0x1D;
        public const byte cmdUmtsGetSsGain = 0x1E;
        public const byte cmdUmtsSetSsGain = 0x1F;
        public const byte cmdUmtsGetScpiChannel = 0x20;
        public const byte cmdUmtsSetScpiChannel = 0x21;
        public const byte cmdUmtsGetPccpChannel = 0x22;
        public const byte cmdUmtsSetPccpChannel = 0x23;
        public const byte cmdUmtsGetDpdChannel = 0x24;
        public const byte cmdUmtsSetDpdChannel = 0x25;
        public const byte cmdUmtsGetDpdSf = 0x26;
        public const byte cmdUmtsSetDpdSf = 0x27;
        public const byte cmdUmtsGetDpdModType = 0x28;
        public const byte cmdUmtsSetDpdModType = 0x29;
        public const byte cmdUmtsCreateData = 0x30;
        // modulation package command code CDMA definitions
        public const byte cmdCdmaSetFrameOffset = 0x10;
        public const byte cmdCdmaGetFrameOffset = 0x11;
        public const byte cmdCdmaSyncToPps = 0x16;
        public const byte cmdCdmaCreateData = 0x20;



        // record id definitions
        private byte ModResponseId;
        private byte TxResponseId;
        private byte DeviceResponseId;


        public bool ItsAlive;
        /// <summary>
        /// ProcessRecord sets this on every incoming record, whatever its id; nothing in this class
        /// clears it.
        /// </summary>
        public bool PacketReceived;
        public bool StatusUpdated;
        public bool DataUpdated;

        public bool WritingCal;


        // Current Transmit stuff
        public double CurrentMHz;
        public double CurrentDbm = -120;
        public ushort CurrentADC;

        // Device stuff
        public string FirmwareVersion = "Not Acquired";
        public char[] chFirmwareVersion = new char[16];
        /// <summary>
        /// A placeholder like FirmwareVersion, replaced only when a serial-number reply is stored.
        /// </summary>
        public string SerialNumber = "XXXXXX";
        public char[] chSerialNumber = new char[6];
        /// <summary>
        /// StoreMiscSettings fills these three flags from the reply bytes; any nonzero byte counts
        /// as true.
        /// </summary>
        public bool KeyBeeps;
        public bool ReversePowerShutdown;
        public bool PowerOnResume;

        // Rf Path stuff
        public Evrafen.Rf.Transmitter[] Tx = new Evrafen.Rf.Transmitter[2];
        public GPSData GpsData = new GPSData();
        /// <summary>
        /// These events are manual-reset, so they stay signaled after a reply. Each builder calls
        /// Reset before writing its frame so the next wait cannot pass on an old signal.
        /// </summary>
        public ManualResetEvent ModResponseEvent = new ManualResetEvent(false);
        public ManualResetEvent TxResponseEvent = new ManualResetEvent(false);
        public ManualResetEvent DeviceResponseEvent = new ManualResetEvent(false);
        public ManualResetEvent CalReadingEvent = new ManualResetEvent(false);
        public ManualResetEvent PowerReadingEvent = new ManualResetEvent(false);
        public ManualResetEvent[] PacketEvent = new ManualResetEvent[255];
        // Info stuff
        private Evrafen.Connection.Portal Port;
        /// <summary>
        /// GetTransmitterInfo fills these arrays with one display string per transmitter. They have
        /// room for two transmitters only.
        /// </summary>
        public string[] TxFreqRangeString = new string[2];
        public string[] TxPowerRangeString = new string[2];
        /// <summary>
        /// GetBandInfo fills this array with one label per band. It has room for ten bands, indices
        /// 0 to 9.
        /// </summary>
        private string[] BandInfoString = new string[10];
        private string ModulationName = "";
        /// <summary>
        /// Port_NewRecord copies the id, data and length of the most recent record here after the
        /// record has been decoded.
        /// </summary>
        private byte RecID;
        private byte[] RecData;
        private uint RecLength;


        // Current Commands
        public byte CurrentModType;


        // Some Device global variables
        public byte TxNum;
        public byte NumXmitters;
        // Tx Status
        private byte tx, ModulationType;
        /// <summary>
        /// All three values are in hertz. StartHz and EndHz come from frequency-range replies; Hz
        /// comes from transmit-parameter replies.
        /// </summary>
        private ulong StartHz, EndHz, Hz;
        /// <summary>
        /// Both GetPowerRange and GetGlobalPowerRange write these fields. The global path divides
        /// by 100 and the per-frequency path stores raw values, so the units depend on which reply
        /// arrived last.
        /// </summary>
        private short MinPower, MaxPower;
        /// <summary>
        /// Both StoreXmitParms and TxCalStoreTableEntryPower write this field. GetXmitParms and
        /// TxCalGetTableEntryPower each return whatever the last such reply held.
        /// </summary>
        public short Power;
        private byte ModOn;
        /// <summary>
        /// TxGetPowerRange's replies use these fields, kept apart from MinPower and MaxPower so the
        /// device-level and transmitter-level ranges do not overwrite each other.
        /// </summary>
        private short GprMinPower, GprMaxPower;
        // Power calibration
        public ulong CalTableFrequency;
        public byte CalTableNEntries;
        public byte Table, Entry;
        public ushort Adc;
        public ushort Threshold;
        public ushort LastReverse;
        // LTE Modulation
        byte LteBandwidth, LteFDD, LteExtendedCP, LteDataModType;
        byte LteTDDCfgNum, LteSSC;
        ushort LteNID;
        // UMTS Modulation
        byte UmtsScramCodeGroup, UmtsPrimaryScramCode;
        ushort UmtsPcpiGain, UmtsScpiGain, UmtsPccpGain, UmtsDpdGain;
        ushort UmtsPsGain, UmtsSsGain;
        ushort UmtsScpiChannel, UmtsPccpChannel, UmtsDpdChannel, UmtsDpdSf;
        byte UmtsDpdModType;
        // CDMA Modulation
        uint CdmaFrameOffset;


        /// <summary>
        /// Both transmitter slots are created up front, so every Store method can write into Tx[0]
        /// or Tx[1] without a null check.
        /// </summary>
        public Tortoise()
        {
            Tx[0] = new Evrafen.Rf.Transmitter();
            Tx[1] = new Evrafen.Rf.Transmitter();
        }

        /// <summary>
        /// Opens the first device, index 0.
        /// </summary>
        public bool Connect()
        {
            return Connect(0);
        }

        /// <summary>
        /// Builds the parser and USB link at 57600 baud, wraps them in a Portal and returns
        /// Port.Connect's result for the given device index.
        /// </summary>
        public bool Connect(int device)
        {
            Evrafen.Connection.EVRAFENParser parser = new Evrafen.Connection.EVRAFENParser();
            Evrafen.Connection.USB usb = new Evrafen.Connection.USB();
            usb.BaudRate = 57600;
            Port = new Evrafen.Connection.Portal(parser, usb);
            // The handler is attached before Port.Connect, so records that arrive as soon as the
            // link opens are already routed to ProcessRecord.
            Port.NewRecord +=
                new Evrafen.Connection.RecordEventHandler(Port_NewRecord);
            return Port.Connect((uint)device);
        }

        private void Port_NewRecord(object sender,
            Evrafen.Connection.RecordEventArgs e)
        {
            // Decoding and event signalling happen inside ProcessRecord, before the last-record
            // fields below are updated. A caller woken by the event may therefore run before RecID
            // and RecData change.
            if (ProcessRecord(e.ID, e.Data, e.Length) == -1) { return; }
            RecID = (byte)e.ID;
            RecData = e.Data; RecLength = e.Length;
            switch (e.ID)
            {
                case cmdGetFirmwareVersion:
                    break;
                case cmdGetSerialNumber:
                    break;
            }
        }

        /// <summary>
        /// Routes a record by its outer id to the Store method that decodes it. Ids with no case
        /// are ignored, but they still set DeviceResponseEvent if they match DeviceResponseId.
        /// </summary>
        public short ProcessRecord(int id, byte[] data, uint bytes)
        {
            short ret = 0;
            PacketReceived = true;
            switch (id)
            {
                case cmdGetFirmwareVersion:
                    StoreFirmwareVersion(data, bytes);
                    break;
                case cmdGetSerialNumber:
                    StoreSerialNumber(data, bytes);
                    break;
                case cmdGetNumXmitters:
                    StoreNumXmitters(data, bytes);
                    break;
                case cmdGetFrequencyRange:
                    StoreFrequencyRange(data, bytes);
                    break;
                case cmdGetPowerRange:
                    StorePowerRange(data, bytes);
                    break;
                case cmdGetGlobalPowerRange:
                    StoreGlobalPowerRange(data, bytes);
                    break;
                case cmdGetModulationType:
                    StoreModulationType(data, bytes);
                    break;
                case cmdGetXmitParms:
                    StoreXmitParms(data, bytes);
                    break;
                case cmdGetStatus:
                    StoreStatus(data, bytes);
                    break;
                case cmdGetMiscSettings:
                    StoreMiscSettings(data, bytes);
                    break;
                case rspGpsReport:
                    StoreGpsData(data, bytes);
                    break;
                // A pass-through reply carries a transmitter or modulation response one layer
                // down; ProcessPassThrough unwraps it.
                case cmdPassThrough:
                    ProcessPassThrough(data, bytes);
                    break;
                default:
                    break;
            }
            // The event is set only after the Store call has filled its fields. This order lets
            // the getter woken by WaitOne read the new value; setting it first could let the
            // getter return the old one.
            if (id == DeviceResponseId)
            {
                DeviceResponseEvent.Set();
            }
            return ret;
        }

        /// <summary>
        /// The record layout is data[0] = transmitter index, data[1] = inner command code, and the
        /// rest is the payload. For example, a record {0x01, 0x06, six bytes} gives tx = 1 and id =
        /// cmdTxGetRfFrequency, and passes the six bytes to TxStoreRfFrequency.
        /// </summary>
        public short ProcessPassThrough(byte[] data, uint bytes)
        {
            short ret = 0;

            byte tx, id;
            tx = data[0];
            id = data[1];

            // The payload is copied out so each Store method can read its fields from offset 0
            // without knowing about the two header bytes.
            byte[] payload = new byte[bytes - 2];
            Buffer.BlockCopy(data, 2, payload, 0, (int)bytes - 2);

            switch (id)
            {
                case cmdTxGetFirmwareVersion:
                    TxStoreFirmwareVersion(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxGetStatus:
                    TxStoreStatus(tx, payload, (uint)payload.Length);
                    break;
                // Replies to both the get and the set code are decoded the same way, so a set
                // reply also updates Tx[tx].Hertz and Tx[tx].BandType.
                case cmdTxGetRfFrequency:
                case cmdTxSetRfFrequency:
                    TxStoreRfFrequency(tx, payload, (uint)payload.Length);
                    break;
                // The RF output has only a set code. Its reply updates the on flag and power level
                // through TxStoreRfOutput.
                case cmdTxSetRfOutput:
                    TxStoreRfOutput(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxGetGeneralInfo:
                    TxStoreGeneralInfo(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxGetBandInfo:
                    TxStoreBandInfo(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxGetModulationType:
                    TxStoreModulationType(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxGetPowerRange:
                    TxStorePowerRange(tx, payload, (uint)payload.Length);
                    break;

                case cmdTxCalGetValid:
                    TxCalStoreValid(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetFrequencyStep:
                    TxCalStoreFrequencyStep(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetPowerStep:
                    TxCalStorePowerStep(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetNumberOfBands:
                    TxCalStoreNumberOfBands(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetStartFrequency:
                    TxCalStoreStartFrequency(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetEndFrequency:
                    TxCalStoreEndFrequency(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetCompareFrequency:
                    TxCalStoreCompareFrequency(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetMaxPower:
                    TxCalStoreMaxPower(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetMinPower:
                    TxCalStoreMinPower(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetStartTable:
                    TxCalStoreStartTable(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetNumberOfTables:
                    TxCalStoreNumberOfTables(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetControlBits:
                    TxCalStoreControlBits(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetModulus:
                    TxCalStoreModulus(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetSynthType:
                    TxCalStoreSynthType(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetSynthDataMask:
                    TxCalStoreSynthDataMask(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetSynthClockMask:
                    TxCalStoreSynthClockMask(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetSynthSelectMask:
                    TxCalStoreSynthSelectMask(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetSynthWord:
                    TxCalStoreSynthWord(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetTableFrequency:
                    TxCalStoreTableFrequency(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetTableNEntries:
                    TxCalStoreTableNEntries(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetTableEntryPower:
                    TxCalStoreTableEntryPower(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetTableEntryAdc:
                    TxCalStoreTableEntryADC(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxCalGetBandType:
                    TxCalStoreBandType(tx, payload, (uint)payload.Length);
                    break;
                 case cmdTxCalGetTableReverse:
                    TxCalStoreTableReverse(tx, payload, (uint)payload.Length);
                    break;
                case cmdTxGetLastReverse:
                    TxStoreLastReverse(tx, payload, (uint)payload.Length);
                    break;

                // A modulation reply is nested inside the pass-through. The payload here starts
                // with the modulation command code.
                case cmdTxModPassThrough:
                    ProcessModPassThrough(tx, payload, (uint)payload.Length);
                    break;

                default:
                    break;
            }
            // TxResponseEvent is set after the store, for the same reason as in ProcessRecord. A
            // modulation reply also passes through here with inner id 0x0C, which matches only if
            // the last TxCommand used that code.
            if (id == TxResponseId)
            {
                TxResponseEvent.Set();
            }
            return ret;
        }

        /// <summary>
        /// data[0] is the modulation command code. The whole buffer, code included, is passed on
        /// because the LTE, UMTS and CDMA handlers strip the code byte themselves.
        /// </summary>
        public short ProcessModPassThrough(byte tx, byte[] data, uint bytes)
        {
            short ret = 0;
            byte id;
            id = data[0];
            byte[] payload = new byte[bytes];
            Buffer.BlockCopy(data, 0, payload, 0, (int)bytes);
            switch (id)
            {
                // for device
                case cmdModGetFirmwareVersion:
                    break;
                case cmdModGetSerialNumber:
                    break;
                case cmdModGetType:
                    break;
                case cmdModSetOutput:
                    break;
                case cmdModGetDescription:
                    break;
                default:
                    // for mod type
                    switch (CurrentModType)
                    {
                        case  MT_LTE: // Set if its a LTE card
                            ProcessLtePassThrough(tx, payload, (uint)payload.Length);
                            break;
                        case MT_UMTS: // Set if its a UMTS card
                            ProcessUmtsPassThrough(tx, payload, (uint)payload.Length);
                            break;
                        case MT_CDMA: // Set if its a CDMA card
                            ProcessCdmaPassThrough(tx, payload, (uint)payload.Length);
                            break;
                    }
                    break;
            }
            // The event is raised even when no decoder ran, so a getter can wake with its cached
            // value unchanged.
            if (id == ModResponseId)
            {
                ModResponseEvent.Set();
            }
            return ret;
        }

        /// <summary>
        /// Strips the leading code byte and decodes the rest. For example, a reply {0x10, 0x03}
        /// sets LteBandwidth to 3, and {0x1E, lo, hi} sets LteNID from two bytes read by
        /// BitConverter in host byte order.
        /// </summary>
        public short ProcessLtePassThrough(byte tx, byte[] data, uint bytes)
        {
            short ret = 0;

            byte id;
            id = data[0];

            byte[] payload = new byte[bytes - 1];
            Buffer.BlockCopy(data, 1, payload, 0, (int)bytes - 1);
            switch (id)
            {
                case cmdLteGetBandwidth:
                    StoreLteBandwidth(payload);
                    break;
                case cmdLteGetFDD:
                    StoreLteFDD(payload);
                    break;
                case cmdLteGetExtendedCP:
                    StoreLteExtendedCP(payload);
                    break;
                case cmdLteGetDataModType:
                    StoreLteDataModType(payload);
                    break;
                case cmdLteGetTDDConfigNum:
                    StoreLteTDDCfgNum(payload);
                    break;
                case cmdLteGetSpecSubCfg:
                    StoreLteSpecSubCfg(payload);
                    break;
                case cmdLteGetNID:
                    StoreLteNID(payload);
                    break;

                // The set codes and create-data have no values to store; they fall through to
                // default, and their replies only signal ModResponseEvent.
                case cmdLteSetBandwidth:
                case cmdLteSetFDD:
                case cmdLteSetExtendedCP:
                case cmdLteSetDataModType:

                case cmdLteSetTDDConfigNum:
                case cmdLteSetSpecSubCfg:

                case cmdLteSetNID:
                case cmdLteCreateData:

                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Same layout as the LTE handler: the code byte first, then a one-byte or two-byte value.
        /// For example, {0x14, 0xE8, 0x03} on a little-endian host gives UmtsPcpiGain = 1000.
        /// </summary>
        public short ProcessUmtsPassThrough(byte tx, byte[] data, uint bytes)
        {
            short ret = 0;

            byte id;
            id = data[0];

            byte[] payload = new byte[bytes - 1];
            Buffer.BlockCopy(data, 1, payload, 0, (int)bytes - 1);
            switch (id)
            {
                case cmdUmtsGetScramCodeGroup:
                    StoreUmtsScramCodeGroup(payload);
                    break;
                case cmdUmtsGetPrimaryScramCode:
                    StoreUmtsPrimaryScramCode(payload);
                    break;
                case cmdUmtsGetPcpiGain:
                    StoreUmtsPcpiGain(payload);
                    break;
                case cmdUmtsGetScpiGain:
                    StoreUmtsScpiGain(payload);
                    break;
                case cmdUmtsGetPccpGain:
                    StoreUmtsPccpGain(payload);
                    break;
                case cmdUmtsGetDpdGain:
                    StoreUmtsDpdGain(payload);
                    break;
                case cmdUmtsGetPsGain:
                    StoreUmtsPsGain(payload);
                    break;
                case cmdUmtsGetSsGain:
                    StoreUmtsSsGain(payload);
                    break;
                case cmdUmtsGetScpiChannel:
                    StoreUmtsScpiChannel(payload);
                    break;
                case cmdUmtsGetPccpChannel:
                    StoreUmtsPccpChannel(payload);
                    break;
                case cmdUmtsGetDpdChannel:
                    StoreUmtsDpdChannel(payload);
                    break;
                case cmdUmtsGetDpdSf:
                    StoreUmtsDpdSf(payload);
                    break;
                case cmdUmtsGetDpdModType:
                    StoreUmtsDpdModType(payload);
                    break;

                // As in the LTE handler, set and create-data replies carry nothing to store and
                // fall through to default.
                case cmdUmtsSetScramCodeGroup:
                case cmdUmtsSetPrimaryScramCode:
                case cmdUmtsSetPcpiGain:
                case cmdUmtsSetScpiGain:
                case cmdUmtsSetPccpGain:
                case cmdUmtsSetDpdGain:
                case cmdUmtsSetPsGain:
                case cmdUmtsSetSsGain:
                case cmdUmtsSetScpiChannel:
                case cmdUmtsSetPccpChannel:
                case cmdUmtsSetDpdChannel:
                case cmdUmtsSetDpdSf:
                case cmdUmtsSetDpdModType:
                case cmdUmtsCreateData:

                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Only the frame-offset get is decoded. Its reply is the code byte followed by a four-byte
        /// unsigned value read by BitConverter.
        /// </summary>
        public short ProcessCdmaPassThrough(byte tx, byte[] data, uint bytes)
        {
            short ret = 0;

            byte id;
            id = data[0];

            byte[] payload = new byte[bytes - 1];
            Buffer.BlockCopy(data, 1, payload, 0, (int)bytes - 1);
            switch (id)
            {
                case cmdCdmaGetFrameOffset:
                    StoreCdmaFrameOffset(payload);
                    break;

                // Set-offset replies fall through to default. The sync-to-PPS code 0x16 has no
                // case here at all, so both only release ModResponseEvent.
                case cmdCdmaSetFrameOffset:

                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// The null check covers a call made before Connect ever created the Portal. The result is
        /// true in every case.
        /// </summary>
        public bool Disconnect()
        {
            if (Port != null)
            {
                Port.Close();
            }
            return true;
        }

        /// <summary>
        /// The two requests run one after another, each waiting up to two seconds. The method
        /// returns true even if both time out, leaving the placeholder strings in place.
        /// </summary>
        public bool Initialize()
        {
            GetFirmwareVersion();
            GetSerialNumber();
            return true;
        }

        public string GetProductName()
        { return "Tortoise Tx"; }

        #region Device Commands
        /// <summary>
        /// The parameterless form passes null with length 0. The builder skips the copy when len is
        /// 0, so the null array is never read.
        /// </summary>
        private void Command(byte cmd)
        {
            Command(cmd, null, 0);
        }

        private void Command(byte cmd, byte parm)
        {
            byte[] b = new byte[1];
            b[0] = parm;
            Command(cmd, b, 1);
        }

        /// <summary>
        /// The two-byte parameter is laid out by Evrafen.Toolbox.ToBytes, and its byte order is
        /// whatever that helper writes.
        /// </summary>
        private void Command(byte cmd, ushort parm)
        {
            byte[] b = new byte[2];
            Evrafen.Toolbox.ToBytes(parm, ref b, 0);
            Command(cmd, b, 2);
        }

        private void Command(byte cmd, byte parm1, byte parm2)
        {
            byte[] b = new byte[2];
            b[0] = parm1;
            b[1] = parm2;
            Command(cmd, b, 2);
        }

        /// <summary>
        /// The frame is [cmd, parms…, 0], len + 2 bytes long. For example, SetXmit(1, 1) writes
        /// {0x0B, 0x01, 0x01, 0x00}. The result tells whether a reply with the same code arrived
        /// within 2000 ms; every caller in this class ignores it, so a timeout leaves the previous
        /// cached values in place.
        /// </summary>
        private bool Command(byte cmd, byte[] parms, int len)
        {
            byte[] b = new byte[2 + len];
            b[0] = cmd;
            if (len > 0) { Buffer.BlockCopy(parms, 0, b, 1, len); }
            b[1 + len] = 0;
            // The expected id is set and the event reset before the write. If the reset came after
            // Port.Write, a fast reply could set the event first and have its signal wiped, making
            // the wait time out.
            DeviceResponseId = cmd;
            DeviceResponseEvent.Reset();
            Port.Write(b, (uint)(len + 2));
            return (DeviceResponseEvent.WaitOne(2000, false));
        }
        #endregion

        #region Tx Commands
        /// <summary>
        /// The transmitter-layer overloads mirror the device-layer ones but route their waits
        /// through TxResponseId and TxResponseEvent.
        /// </summary>
        private bool TxCommand(byte cmd)
        {
            return TxCommand(cmd, null, 0);
        }

        private bool TxCommand(byte cmd, byte parm)
        {
            byte[] b = new byte[1];
            b[0] = parm;
            return TxCommand(cmd, b, 1);
        }

        /// <summary>
        /// The frame is [cmdPassThrough, TxNum, cmd, parms…, 0], len + 4 bytes long. For example,
        /// with TxNum = 1, TxGetBandInfo(2) writes {0xF1, 0x01, 0x09, 0x02, 0x00}. DeviceResponseId
        /// is left unchanged, and only TxResponseEvent is waited on.
        /// </summary>
        private bool TxCommand(byte cmd, byte[] parms, int len)
        {
            byte[] b = new byte[4 + len];
            b[0] = cmdPassThrough;
            b[1] = TxNum;
            b[2] = cmd;
            if (len > 0) { Buffer.BlockCopy(parms, 0, b, 3, len); }
            b[3 + len] = 0;
            TxResponseId = cmd;
            TxResponseEvent.Reset();
            Port.Write(b, (uint)(len + 4));
            return (TxResponseEvent.WaitOne(2000, false));
        }
        #endregion

        #region Module Commands
        /// <summary>
        /// The modulation-layer overloads pack a byte, ushort or uint parameter and forward it to
        /// the array form.
        /// </summary>
        private bool ModCommand(byte cmd)
        {
            return ModCommand(cmd, null, 0);
        }

        private bool ModCommand(byte cmd, byte parm)
        {
            byte[] b = new byte[1];
            b[0] = parm;
            return ModCommand(cmd, b, 1);
        }

        private bool ModCommand(byte cmd, ushort parm)
        {
            byte[] b = new byte[2];
            Evrafen.Toolbox.ToBytes(parm, ref b, 0);
            return ModCommand(cmd, b, 2);
        }

        private bool ModCommand(byte cmd, uint parm)
        {
            byte[] b = new byte[4];
            Evrafen.Toolbox.ToBytes(parm, ref b, 0);
            return ModCommand(cmd, b, 4);
        }

        /// <summary>
        /// The frame is [cmdPassThrough, TxNum, cmdTxModPassThrough, cmd, parms…, 0], len + 5 bytes
        /// long. For example, SetLteBandwidth(3) with TxNum = 0 writes {0xF1, 0x00, 0x0C, 0x11,
        /// 0x03, 0x00}. Only ModResponseEvent is waited on.
        /// </summary>
        private bool ModCommand(byte cmd, byte[] parms, int len)
        {
            byte[] b = new byte[5 + len];
            b[0] = cmdPassThrough;
            b[1] = TxNum;
            b[2] = cmdTxModPassThrough;
            b[3] = cmd;
            if (len > 0) { Buffer.BlockCopy(parms, 0, b, 4, len); }
            b[4 + len] = 0;
            ModResponseId = cmd;
            ModResponseEvent.Reset();
            Port.Write(b, (uint)(len + 5));
            return (ModResponseEvent.WaitOne(2000, false));
        }
        #endregion

        #region Device
        /// <summary>
        /// Blocks until the reply is stored or two seconds pass, then returns the cached string.
        /// </summary>
        public string GetFirmwareVersion()
        {
            Command(cmdGetFirmwareVersion);
            return FirmwareVersion;
        }

        private void StoreFirmwareVersion(byte[] data, uint length)
        {
            // Decodes every reply byte as ASCII; Evrafen.Toolbox.CleanString then post-processes
            // the text.
            FirmwareVersion = Encoding.ASCII.GetString(data, 0, (int)length);
            FirmwareVersion = Evrafen.Toolbox.CleanString(FirmwareVersion);
        }

        /// <summary>
        /// Works like GetFirmwareVersion: it returns "XXXXXX" until a serial reply is stored.
        /// </summary>
        public string GetSerialNumber()
        {
            Command(cmdGetSerialNumber);
            return SerialNumber;
        }

        private void StoreSerialNumber(byte[] data, uint length)
        {
            SerialNumber = Encoding.ASCII.GetString(data, 0, (int)length);
            SerialNumber = Evrafen.Toolbox.CleanString(SerialNumber);
        }

        /// <summary>
        /// Sends a 12-byte parameter block: a fixed four-byte prefix, up to six ASCII serial
        /// characters at indices 4 to 9, and zeros after them. "AB12" fills indices 4 to 7 and
        /// zeroes 8 to 11. "A1B2C3D4" is cut to "A1B2C3". Encoding.ASCII turns non-ASCII characters
        /// into '?', and a null sn throws ArgumentNullException.
        /// </summary>
        public void WriteSerialNumber(string sn)
        {
            byte[] b = new byte[12];
            b[0] = (byte)'S';
            b[1] = (byte)'A';
            b[2] = (byte)'K';
            b[3] = (byte)'E';
            byte[] serial = Encoding.ASCII.GetBytes(sn);
            int l = Math.Min(serial.Length, 6);
            Buffer.BlockCopy(serial, 0, b, 4, l);
            // The loop runs from l to 7, writing indices l + 4 to 11, so the bytes after a short
            // serial are zero. The new byte[12] is already zero-filled as well.
            for (int i = l; i < 8; i++) { b[i + 4] = 0x00; }
            Command(cmdWriteSerialNumber, b, 12);
        }

        public byte GetNumXmitters()
        {
            Command(cmdGetNumXmitters);
            return NumXmitters;
        }

        /// <summary>
        /// The transmitter count is the first reply byte. GetTransmitterInfo uses it as its loop
        /// bound.
        /// </summary>
        private void StoreNumXmitters(byte[] data, uint length)
        {
            NumXmitters = data[0];
        }

        /// <summary>
        /// Converts the cached hertz to MHz after the wait. For example, StartHz = 698000000 gives
        /// 698.0.
        /// </summary>
        public void GetFrequencyRange(byte tx,
            ref double start_mhz, ref double end_mhz)
        {
            Command(cmdGetFrequencyRange, tx);
            start_mhz = StartHz / 1000000.0;
            end_mhz = EndHz / 1000000.0;
        }

        /// <summary>
        /// The reply layout is the transmitter byte, then start hertz in bytes 1 to 5, then end
        /// hertz in bytes 6 to 10. The transmitter byte is saved but not compared with the one
        /// requested.
        /// </summary>
        private void StoreFrequencyRange(byte[] data, uint length)
        {
            tx = data[0];
            StartHz = Evrafen.Toolbox.ToUInt64(data, 1, 5);
            EndHz = Evrafen.Toolbox.ToUInt64(data, 6, 5);
        }

        /// <summary>
        /// The 7-byte request is tx, hz in five bytes at indices 1 to 5, then mod_on. Five bytes
        /// can carry at most 2^40 − 1.
        /// </summary>
        public void GetPowerRange(byte tx, ulong hz, byte mod_on,
            ref short min_power, ref short max_power)
        {
            byte[] b = new byte[7];
            b[0] = tx;
            Evrafen.Toolbox.ClipUInt64(hz, ref b, 1, 5);
            b[6] = mod_on;
            Command(cmdGetPowerRange, b, 7);
            min_power = MinPower;
            max_power = MaxPower;
        }

        /// <summary>
        /// Skips the first seven reply bytes, the same count as the request's tx, hertz and mod_on
        /// fields. The two int16 limits are stored unscaled.
        /// </summary>
        private void StorePowerRange(byte[] data, uint length)
        {
            MinPower = BitConverter.ToInt16(data, 7);
            MaxPower = BitConverter.ToInt16(data, 9);
        }

        public void GetGlobalPowerRange(byte tx,
            ref short min_power, ref short max_power)
        {
            Command(cmdGetGlobalPowerRange, tx);
            min_power = MinPower;
            max_power = MaxPower;
        }

        /// <summary>
        /// Divides by 100 with integer division, which truncates toward zero. Raw 2599 gives 25 and
        /// raw -1050 gives -10, so fractions are lost.
        /// </summary>
        private void StoreGlobalPowerRange(byte[] data, uint length)
        {
            MinPower = (short)(BitConverter.ToInt16(data, 1) / 100);
            MaxPower = (short)(BitConverter.ToInt16(data, 3) / 100);
        }

        public void GetModulationType(byte tx,
            out byte type, out string name)
        {
            Command(cmdGetModulationType, tx);
            type = ModulationType;
            name = ModulationName;
        }

        /// <summary>
        /// Skips data[0], takes the type from data[1], and decodes bytes 2 onward as the ASCII
        /// name.
        /// </summary>
        private void StoreModulationType(byte[] data, uint length)
        {
            ModulationType = data[1];
            ModulationName = Encoding.ASCII.GetString(data, 2, (int)length - 2);
            ModulationName = Evrafen.Toolbox.CleanString(ModulationName);
        }

        /// <summary>
        /// The 9-byte block is tx, hz in five bytes at indices 1 to 5, power as two bytes at 6 and
        /// 7, then mod_on at 8.
        /// </summary>
        public void SetXmitParms(byte tx, ulong hz, short power, byte mod_on)
        {
            byte[] b = new byte[9];
            b[0] = tx;
            Evrafen.Toolbox.ClipUInt64(hz, ref b, 1, 5);
            Evrafen.Toolbox.ToBytes(power, ref b, 6);
            b[8] = mod_on;
            Command(cmdSetXmitParms, b, 9);
        }

        public void GetXmitParms(byte tx,
            out ulong hz, out short power, out byte mod_on)
        {
            Command(cmdGetXmitParms, tx);
            hz = Hz;
            power = Power;
            mod_on = ModOn;
        }

        /// <summary>
        /// Reads the same layout as SetXmitParms builds, starting after the leading transmitter
        /// byte.
        /// </summary>
        private void StoreXmitParms(byte[] data, uint length)
        {
            Hz = Evrafen.Toolbox.ToUInt64(data, 1, 5);
            Power = BitConverter.ToInt16(data, 6);
            ModOn = data[8];
        }

        /// <summary>
        /// Sends two bytes, the transmitter index and the on value.
        /// </summary>
        public void SetXmit(byte tx, byte on)
        {
            Command(cmdSetXmit, tx, on);
        }

        public void GetStatus()
        {
            Command(cmdGetStatus);
        }

        /// <summary>
        /// The reply has six bytes per transmitter, twelve in all: a valid byte, a flags byte, then
        /// int16 temperature and int16 current. Flag bits: 0x01 on, 0x02 reverse-power warning,
        /// 0x04 synth unlocked, 0x08 power unlocked. For example, flags 0x05 sets On and
        /// SynthUnlocked and clears the other two.
        /// </summary>
        private void StoreStatus(byte[] data, uint length)
        {
            short index = 0;
            for (int i = 0; i < 2; i++)
            {
                if (data[index] != 0)
                {
                    Tx[i].Status.Valid = true;
                }
                else
                {
                    Tx[i].Status.Valid = false;
                }
                index += 1;
                if ((data[index] & 0x01) > 0)
                {
                    Tx[i].Status.On = true;
                }
                else
                {
                    Tx[i].Status.On = false;
                }
                if ((data[index] & 0x02) > 0)
                {
                    Tx[i].Status.ReversePowerWarn = true;
                }
                else
                {
                    Tx[i].Status.ReversePowerWarn = false;
                }
                if ((data[index] & 0x04) > 0)
                {
                    Tx[i].Status.SynthUnlocked = true;
                }
                else
                {
                    Tx[i].Status.SynthUnlocked = false;
                }
                if ((data[index] & 0x08) > 0)
                {
                    Tx[i].Status.PowerUnlocked = true;
                }
                else
                {
                    Tx[i].Status.PowerUnlocked = false;
                }
                index += 1;
                // The signed int16 values are 8.8 fixed point, so dividing by 256.0 gives the
                // value. Raw 6528 (0x1980) gives 25.5, and negative raw values give negative
                // readings.
                Tx[i].Status.Celsius = BitConverter.ToInt16(data, index) / 256.0;
                index += 2;
                Tx[i].Status.PaAmperes = BitConverter.ToInt16(data, index) / 256.0;
                index += 2;
            }
        }

        /// <summary>
        /// Sends three one-byte switches in the order key beeps, reverse-power shutdown, power-on
        /// resume; StoreMiscSettings reads them back in the same order.
        /// </summary>
        public void SetMiscSettings(byte key_beeps, byte rev_pwr_shut,
            byte pwr_on_resume)
        {
            byte[] b = new byte[3];
            b[0] = key_beeps;
            b[1] = rev_pwr_shut;
            b[2] = pwr_on_resume;
            Command(cmdSetMiscSettings, b, 3);
        }

        public void GetMiscSettings()
        {
            Command(cmdGetMiscSettings);
        }

        /// <summary>
        /// Each of the three reply bytes maps to one flag; zero is false and any other value is
        /// true.
        /// </summary>
        private void StoreMiscSettings(byte[] data, uint length)
        {
            if (data[0] != 0) { KeyBeeps = true; }
            else { KeyBeeps = false; }
            if (data[1] != 0) { ReversePowerShutdown = true; }
            else { ReversePowerShutdown = false; }
            if (data[2] != 0) { PowerOnResume = true; }
            else { PowerOnResume = false; }
        }

        /// <summary>
        /// Reporting on is sent as 0xFF and off as 0; the reports themselves arrive as rspGpsReport
        /// records.
        /// </summary>
        public void GpsReporting(bool report)
        {
            if (report == true)
            {
                Command(cmdGpsReporting, 0xFF);
            }
            else
            {
                Command(cmdGpsReporting, 0);
            }
        }

        /// <summary>
        /// Hands the whole GPS record to GpsData.Load for parsing.
        /// </summary>
        private void StoreGpsData(byte[] data, uint length)
        {
            GpsData.Load(data, length);
        }
        #endregion

        #region Tx
        /// <summary>
        /// The transmitter getters return nothing. Their results land in the Tx entry named by the
        /// reply's transmitter byte, once the wait ends.
        /// </summary>
        public void TxGetFirmwareVersion()
        {
            TxCommand(cmdTxGetFirmwareVersion);
        }

        public void TxStoreFirmwareVersion(byte tx, byte[] data, uint len)
        {
            Tx[tx].FirmwareVersion = Encoding.ASCII.GetString(data, 0, (int)len);
            Tx[tx].FirmwareVersion = Evrafen.Toolbox.CleanString(Tx[tx].FirmwareVersion);
        }

        public void TxGetStatus()
        {
            TxCommand(cmdTxGetStatus);
        }

        /// <summary>
        /// Bits 0x01 and 0x02 map straight to On and ReversePowerWarning. Bits 0x04 and 0x08 are
        /// inverted into SynthLock and PowerLoopLock. For example, status 0x05 gives On true,
        /// ReversePowerWarning false, SynthLock false and PowerLoopLock true.
        /// </summary>
        public void TxStoreStatus(byte tx, byte[] data, uint len)
        {
            byte status = data[0];
            if ((status & 0x01) > 0) { Tx[tx].On = true; }
            else { Tx[tx].On = false; }
            if ((status & 0x02) > 0) { Tx[tx].ReversePowerWarning = true; }
            else { Tx[tx].ReversePowerWarning = false; }
            if ((status & 0x04) > 0) { Tx[tx].SynthLock = false; }
            else { Tx[tx].SynthLock = true; }
            if ((status & 0x08) > 0) { Tx[tx].PowerLoopLock = false; }
            else { Tx[tx].PowerLoopLock = true; }
            // These are unsigned 8.8 fixed-point values, unlike the signed values in StoreStatus.
            // Raw 7040 gives 27.5.
            Tx[tx].Temperature = BitConverter.ToUInt16(data, 1) / 256.0;
            Tx[tx].Current = BitConverter.ToUInt16(data, 3) / 256.0;
        }

        /// <summary>
        /// The 6-byte block is hertz in five bytes followed by the band type.
        /// </summary>
        public void TxSetRfFrequency(ulong hz, byte band_type)
        {
            byte[] b = new byte[6];
            Evrafen.Toolbox.ClipUInt64(hz, ref b, 0, 5);
            b[5] = band_type;
            TxCommand(cmdTxSetRfFrequency, b, 6);
        }

        public void TxGetRfFrequency()
        {
            TxCommand(cmdTxGetRfFrequency);
        }

        public void TxStoreRfFrequency(byte tx, byte[] data, uint len)
        {
            Tx[tx].Hertz = Evrafen.Toolbox.ToUInt64(data, 0, 5);
            Tx[tx].BandType = data[5];
        }

        /// <summary>
        /// Power is sent in hundredths of a dBm and truncated by the cast: 12.345 dBm becomes 1234.
        /// A short keeps this within ±327.67 dBm. The frame payload is {1, power low/high}.
        /// </summary>
        public void TxTransmitOn(double dBm)
        {
            byte[] b = new byte[3];
            b[0] = 1;
            short power = (short)(dBm * 100);
            Evrafen.Toolbox.ToBytes(power, ref b, 1);
            TxCommand(cmdTxSetRfOutput, b, 3);
        }

        /// <summary>
        /// Uses the same command and layout as TxTransmitOn, with the on byte and the power both
        /// zero.
        /// </summary>
        public void TxTransmitOff()
        {
            byte[] b = new byte[3];
            b[0] = 0;
            short power = 0;
            Evrafen.Toolbox.ToBytes(power, ref b, 1);
            TxCommand(cmdTxSetRfOutput, b, 3);
        }

        /// <summary>
        /// The reply's first byte is the on flag. The int16 at offset 1 is stored unscaled in
        /// PowerLevel, in the same hundredths units TxTransmitOn sends.
        /// </summary>
        public void TxStoreRfOutput(byte tx, byte[] data, uint len)
        {
            if (data[0] == 0) { Tx[tx].On = false; }
            else { Tx[tx].On = true; }
            Tx[tx].PowerLevel = BitConverter.ToInt16(data, 1);
        }

        public void TxGetGeneralInfo()
        {
            TxCommand(cmdTxGetGeneralInfo);
        }

        /// <summary>
        /// The 9-byte layout is a calibration-valid flag, the hertz step in bytes 1 to 5, an int16
        /// power step at 6, then the band count at 8. GetBandInfo uses that count as its loop
        /// bound.
        /// </summary>
        public void TxStoreGeneralInfo(byte tx, byte[] data, uint len)
        {
            if (data[0] == 0) { Tx[tx].ValidCal = false; }
            else { Tx[tx].ValidCal = true; }
            Tx[tx].HertzStep = Evrafen.Toolbox.ToUInt64(data, 1, 5);
            Tx[tx].PowerStep = BitConverter.ToInt16(data, 6);
            Tx[tx].Bands = data[8];
        }

        public void TxGetBandInfo(byte band)
        {
            TxCommand(cmdTxGetBandInfo, band);
        }

        /// <summary>
        /// The reply's first byte selects the band entry. It is followed by min and max hertz (five
        /// bytes each, at 1 and 6) and int16 min and max power at 11 and 13.
        /// </summary>
        public void TxStoreBandInfo(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].HertzMin = Evrafen.Toolbox.ToUInt64(data, 1, 5);
            Tx[tx].Band[band].HertzMax = Evrafen.Toolbox.ToUInt64(data, 6, 5);
            Tx[tx].Band[band].PowerMin = BitConverter.ToInt16(data, 11);
            Tx[tx].Band[band].PowerMax = BitConverter.ToInt16(data, 13);
        }

        public void TxGetModulationType()
        {
            TxCommand(cmdTxGetModulationType);
        }

        public void TxStoreModulationType(byte tx, byte[] data, uint len)
        {
            Tx[tx].ModulationType = data[0];
        }

        /// <summary>
        /// Sends three leading bytes of 1 and the ADC value as two bytes at offset 3, five bytes in
        /// all. TxTransmitOffByAdc sends the same shape with all zeros.
        /// </summary>
        public void TxTransmitOnByAdc(ushort adc)
        {
            byte[] b = new byte[5];
            b[0] = 1;
            b[1] = 1;
            b[2] = 1;
            Evrafen.Toolbox.ToBytes(adc, ref b, 3);
            TxCommand(cmdTxSetRfOutputByAdc, b, 5);
        }

        public void TxTransmitOffByAdc()
        {
            byte[] b = new byte[5];
            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            ushort temp = 0;
            Evrafen.Toolbox.ToBytes(temp, ref b, 3);
            TxCommand(cmdTxSetRfOutputByAdc, b, 5);
        }

        /// <summary>
        /// The result is cached in GprMinPower and GprMaxPower, so it does not disturb the
        /// device-level MinPower and MaxPower.
        /// </summary>
        public void TxGetPowerRange(ulong frequency, byte band_type,
            out short min_power, out short max_power)
        {
            byte[] b = new byte[6];
            Evrafen.Toolbox.ClipUInt64(frequency, ref b, 0, 5);
            b[5] = band_type;
            TxCommand(cmdTxGetPowerRange, b, 6);
            min_power = GprMinPower;
            max_power = GprMaxPower;
        }

        /// <summary>
        /// The two int16 limits sit at offsets 0 and 2 and are stored unscaled.
        /// </summary>
        public void TxStorePowerRange(byte tx, byte[] data, uint len)
        {
            GprMinPower = BitConverter.ToInt16(data, 0);
            GprMaxPower = BitConverter.ToInt16(data, 2);
        }

        /// <summary>
        /// Locking and unlocking both send cmdTxCalUnlock. Only the first byte differs: 0x00 here,
        /// 0xFF in TxCalUnLock. It is followed by the same four-byte prefix that WriteSerialNumber
        /// sends.
        /// </summary>
        public void TxCalLock()
        {
            byte[] b = new byte[5];
            b[0] = 0x00;
            b[1] = (byte)'S';
            b[2] = (byte)'A';
            b[3] = (byte)'K';
            b[4] = (byte)'E';
            TxCommand(cmdTxCalUnlock, b, 5);
        }

        public void TxCalUnLock()
        {
            byte[] b = new byte[5];
            b[0] = 0xFF;
            b[1] = (byte)'S';
            b[2] = (byte)'A';
            b[3] = (byte)'K';
            b[4] = (byte)'E';
            TxCommand(cmdTxCalUnlock, b, 5);
        }

        /// <summary>
        /// Setting and clearing the calibration-valid flag share one code, with parameter 1 or 0.
        /// </summary>
        public void TxCalSetValid()
        {
            TxCommand(cmdTxCalSetValid, 1);
        }

        public void TxCalClearValid()
        {
            TxCommand(cmdTxCalSetValid, 0);
        }

        public void TxCalGetValid()
        {
            TxCommand(cmdTxCalGetValid);
        }

        private void TxCalStoreValid(byte tx, byte[] data, uint len)
        {
            if (data[0] == 0) { Tx[tx].ValidCal = false; }
            else { Tx[tx].ValidCal = true; }
        }

        /// <summary>
        /// The hertz step is packed into five bytes, like every other frequency sent to the
        /// transmitter.
        /// </summary>
        public void TxCalSetFrequencyStep(ulong hz)
        {
            byte[] b = new byte[5];
            Evrafen.Toolbox.ClipUInt64(hz, ref b, 0, 5);
            TxCommand(cmdTxCalSetFrequencyStep, b, 5);
        }

        public void TxCalGetFrequencyStep()
        {
            TxCommand(cmdTxCalGetFrequencyStep);
        }

        private void TxCalStoreFrequencyStep(byte tx, byte[] data, uint len)
        {
            Tx[tx].HertzStep = Evrafen.Toolbox.ToUInt64(data, 0, 5);
        }

        /// <summary>
        /// The power step goes out as two bytes; TxCalStorePowerStep reads it back as an int16 at
        /// offset 0.
        /// </summary>
        public void TxCalSetPowerStep(short power)
        {
            byte[] b = new byte[2];
            Evrafen.Toolbox.ToBytes(power, ref b, 0);
            TxCommand(cmdTxCalSetPowerStep, b, 2);
        }

        public void TxCalGetPowerStep()
        {
            TxCommand(cmdTxCalGetPowerStep);
        }

        private void TxCalStorePowerStep(byte tx, byte[] data, uint len)
        {
            Tx[tx].PowerStep = BitConverter.ToInt16(data, 0);
        }

        public void TxCalSetNumberOfBands(byte bands)
        {
            TxCommand(cmdTxCalSetNumberOfBands, bands);
        }

        public void TxCalGetNumberOfBands()
        {
            TxCommand(cmdTxCalGetNumberOfBands);
        }

        private void TxCalStoreNumberOfBands(byte tx, byte[] data, uint len)
        {
            Tx[tx].Bands = data[0];
        }

        /// <summary>
        /// The band-indexed calibration setters share one layout: band byte first, then the value.
        /// Their getters send only the band. The Store methods take the band index from reply byte
        /// 0, so the reply, not the request, picks which Band entry is written.
        /// </summary>
        public void TxCalSetStartFrequency(byte band, ulong hz)
        {
            byte[] b = new byte[6];
            b[0] = band;
            Evrafen.Toolbox.ClipUInt64(hz, ref b, 1, 5);
            TxCommand(cmdTxCalSetStartFrequency, b, 6);
        }

        public void TxCalGetStartFrequency(byte band)
        {
            TxCommand(cmdTxCalGetStartFrequency, band);
        }

        private void TxCalStoreStartFrequency(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].HertzMin = Evrafen.Toolbox.ToUInt64(data, 1, 5);
        }


        public void TxCalSetEndFrequency(byte band, ulong hz)
        {
            byte[] b = new byte[6];
            b[0] = band;
            Evrafen.Toolbox.ClipUInt64(hz, ref b, 1, 5);
            TxCommand(cmdTxCalSetEndFrequency, b, 6);
        }

        public void TxCalGetEndFrequency(byte band)
        {
            TxCommand(cmdTxCalGetEndFrequency, band);
        }

        private void TxCalStoreEndFrequency(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].HertzMax = Evrafen.Toolbox.ToUInt64(data, 1, 5);
        }

        public void TxCalSetCompareFrequency(byte band, ulong hz)
        {
            byte[] b = new byte[6];
            b[0] = band;
            Evrafen.Toolbox.ClipUInt64(hz, ref b, 1, 5);
            TxCommand(cmdTxCalSetCompareFrequency, b, 6);
        }

        public void TxCalGetCompareFrequency(byte band)
        {
            TxCommand(cmdTxCalGetCompareFrequency, band);
        }

        private void TxCalStoreCompareFrequency(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].HertzCompare = Evrafen.Toolbox.ToUInt64(data, 1, 5);
        }

        /// <summary>
        /// The modulus goes out as four bytes after the band; TxCalStoreModulus reads it back with
        /// BitConverter.ToUInt32 at offset 1.
        /// </summary>
        public void TxCalSetModulus(byte band, uint modulus)
        {
            byte[] b = new byte[5];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(modulus, ref b, 1);
            TxCommand(cmdTxCalSetModulus, b, 5);
        }

        public void TxCalGetModulus(byte band)
        {
            TxCommand(cmdTxCalGetModulus, band);
        }

        private void TxCalStoreModulus(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].Modulus = BitConverter.ToUInt32(data, 1);
        }

        public void TxCalSetMaxPower(byte band, short power)
        {
            byte[] b = new byte[3];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(power, ref b, 1);
            TxCommand(cmdTxCalSetMaxPower, b, 3);
        }

        public void TxCalGetMaxPower(byte band)
        {
            TxCommand(cmdTxCalGetMaxPower, band);
        }

        private void TxCalStoreMaxPower(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].PowerMax = BitConverter.ToInt16(data, 1);
        }

        public void TxCalSetMinPower(byte band, short power)
        {
            byte[] b = new byte[3];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(power, ref b, 1);
            TxCommand(cmdTxCalSetMinPower, b, 3);
        }

        public void TxCalGetMinPower(byte band)
        {
            TxCommand(cmdTxCalGetMinPower, band);
        }

        private void TxCalStoreMinPower(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].PowerMin = BitConverter.ToInt16(data, 1);
        }

        /// <summary>
        /// The start table, table count, control bits and the three synth masks all use a band byte
        /// plus a two-byte value: three bytes sent, and a ushort read back at offset 1.
        /// </summary>
        public void TxCalSetStartTable(byte band, ushort start_table)
        {
            byte[] b = new byte[3];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(start_table, ref b, 1);
            TxCommand(cmdTxCalSetStartTable, b, 3);
        }

        public void TxCalGetStartTable(byte band)
        {
            TxCommand(cmdTxCalGetStartTable, band);
        }

        private void TxCalStoreStartTable(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].StartTable = BitConverter.ToUInt16(data, 1);
        }

        public void TxCalSetNumberOfTables(byte band, ushort num_tables)
        {
            byte[] b = new byte[3];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(num_tables, ref b, 1);
            TxCommand(cmdTxCalSetNumberOfTables, b, 3);
        }

        public void TxCalGetNumberOfTables(byte band)
        {
            TxCommand(cmdTxCalGetNumberOfTables, band);
        }

        private void TxCalStoreNumberOfTables(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].TableCount = BitConverter.ToUInt16(data, 1);
        }

        public void TxCalSetControlBits(byte band, ushort control_bits)
        {
            byte[] b = new byte[3];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(control_bits, ref b, 1);
            TxCommand(cmdTxCalSetControlBits, b, 3);
        }

        public void TxCalGetControlBits(byte band)
        {
            TxCommand(cmdTxCalGetControlBits, band);
        }

        private void TxCalStoreControlBits(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].ControlBits = BitConverter.ToUInt16(data, 1);
        }

        /// <summary>
        /// The synth type is a single byte after the band, so both the request and the reply are
        /// two bytes.
        /// </summary>
        public void TxCalSetSynthType(byte band, byte synth_type)
        {
            byte[] b = new byte[2];
            b[0] = band;
            b[1] = synth_type;
            TxCommand(cmdTxCalSetSynthType, b, 2);
        }

        public void TxCalGetSynthType(byte band)
        {
            TxCommand(cmdTxCalGetSynthType, band);
        }

        private void TxCalStoreSynthType(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].SynthType = data[1];
        }

        public void TxCalSetSynthDataMask(byte band, ushort synth_data_mask)
        {
            byte[] b = new byte[3];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(synth_data_mask, ref b, 1);
            TxCommand(cmdTxCalSetSynthDataMask, b, 3);
        }

        public void TxCalGetSynthDataMask(byte band)
        {
            TxCommand(cmdTxCalGetSynthDataMask, band);
        }

        private void TxCalStoreSynthDataMask(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].SynthDataMask = BitConverter.ToUInt16(data, 1);
        }

        public void TxCalSetSynthClockMask(byte band, ushort synth_clock_mask)
        {
            byte[] b = new byte[3];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(synth_clock_mask, ref b, 1);
            TxCommand(cmdTxCalSetSynthClockMask, b, 3);
        }

        public void TxCalGetSynthClockMask(byte band)
        {
            TxCommand(cmdTxCalGetSynthClockMask, band);
        }

        private void TxCalStoreSynthClockMask(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].SynthClockMask = BitConverter.ToUInt16(data, 1);
        }

        public void TxCalSetSynthSelectMask(byte band, ushort synth_select_mask)
        {
            byte[] b = new byte[3];
            b[0] = band;
            Evrafen.Toolbox.ToBytes(synth_select_mask, ref b, 1);
            TxCommand(cmdTxCalSetSynthSelectMask, b, 3);
        }

        public void TxCalGetSynthSelectMask(byte band)
        {
            TxCommand(cmdTxCalGetSynthSelectMask, band);
        }

        private void TxCalStoreSynthSelectMask(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            Tx[tx].Band[band].SynthSelectMask = BitConverter.ToUInt16(data, 1);
        }

        /// <summary>
        /// The 6-byte block is band, word index, then the four-byte value at offset 2.
        /// </summary>
        public void TxCalSetSynthWord(byte band, byte index, uint value)
        {
            byte[] b = new byte[6];
            b[0] = band;
            b[1] = index;
            Evrafen.Toolbox.ToBytes(value, ref b, 2);
            TxCommand(cmdTxCalSetSynthWord, b, 6);
        }

        public void TxCalGetSynthWord(byte band, byte index)
        {
            byte[] b = new byte[2];
            b[0] = band;
            b[1] = index;
            TxCommand(cmdTxCalGetSynthWord, b, 2);
        }

        /// <summary>
        /// Both the band and the word index come from the reply, so this writes whichever slot the
        /// transmitter echoes back.
        /// </summary>
        private void TxCalStoreSynthWord(byte tx, byte[] data, uint len)
        {
            byte band = data[0];
            byte index = data[1];
            Tx[tx].Band[band].SynthWord[index] = BitConverter.ToUInt32(data, 2);
        }

        public void TxCalSetTableFrequency(byte table, ulong hz)
        {
            byte[] b = new byte[6];
            b[0] = table;
            Evrafen.Toolbox.ClipUInt64(hz, ref b, 1, 5);
            TxCommand(cmdTxCalSetTableFrequency, b, 6);
        }

        /// <summary>
        /// Returns the cached hertz converted to MHz. The stored value comes from reply bytes 1 to
        /// 5; the table number in byte 0 is not checked against the request.
        /// </summary>
        public double TxCalGetTableFrequency(byte table)
        {
            TxCommand(cmdTxCalGetTableFrequency, table);
            return (CalTableFrequency / 1000000.0);
        }

        private void TxCalStoreTableFrequency(byte tx, byte[] data, uint len)
        {
            CalTableFrequency = Evrafen.Toolbox.ToUInt64(data, 1, 5);
        }

        public void TxCalSetTableNEntries(byte table, byte entries)
        {
            byte[] b = new byte[2];
            b[0] = table;
            b[1] = entries;
            TxCommand(cmdTxCalSetTableNEntries, b, 2);
        }

        /// <summary>
        /// Returns CalTableNEntries as an int after the wait. The count is reply byte 1; byte 0 is
        /// skipped.
        /// </summary>
        public int TxCalGetTableNEntries(byte table)
        {
            TxCommand(cmdTxCalGetTableNEntries, table);
            return CalTableNEntries;
        }

        private void TxCalStoreTableNEntries(byte tx, byte[] data, uint len)
        {
            CalTableNEntries = data[1];
        }

        public void TxCalSetTableEntryPower(byte table, byte entry, short power)
        {
            byte[] b = new byte[4];
            b[0] = table;
            b[1] = entry;
            Evrafen.Toolbox.ToBytes(power, ref b, 2);
            TxCommand(cmdTxCalSetTableEntryPower, b, 4);
        }

        /// <summary>
        /// Returns the shared Power field, which GetXmitParms also fills. The result is only the
        /// table entry's power if this request's reply was the last to write it.
        /// </summary>
        public short TxCalGetTableEntryPower(byte table, byte entry)
        {
            byte[] b = new byte[2];
            b[0] = table;
            b[1] = entry;
            TxCommand(cmdTxCalGetTableEntryPower, b, 2);
            return Power;
        }

        /// <summary>
        /// Table, Entry and Power are all taken from the reply rather than the request.
        /// </summary>
        private void TxCalStoreTableEntryPower(byte tx, byte[] data, uint len)
        {
            Table = data[0];
            Entry = data[1];
            Power = BitConverter.ToInt16(data, 2);
        }

        public void TxCalSetTableEntryADC(byte table, byte entry, ushort adc)
        {
            byte[] b = new byte[4];
            b[0] = table;
            b[1] = entry;
            Evrafen.Toolbox.ToBytes(adc, ref b, 2);
            TxCommand(cmdTxCalSetTableEntryAdc, b, 4);
        }

        /// <summary>
        /// Returns the cached Adc after the wait, as TxCalGetTableEntryPower does for Power.
        /// </summary>
        public ushort TxCalGetTableEntryADC(byte table, byte entry)
        {
            byte[] b = new byte[2];
            b[0] = table;
            b[1] = entry;
            TxCommand(cmdTxCalGetTableEntryAdc, b, 2);
            return Adc;
        }

        private void TxCalStoreTableEntryADC(byte tx, byte[] data, uint len)
        {
            Table = data[0];
            Entry = data[1];
            Adc = BitConverter.ToUInt16(data, 2);
        }

        public void TxCalSetBandType(byte band, byte type)
        {
            byte[] b = new byte[2];
            b[0] = band;
            b[1] = type;
            TxCommand(cmdTxCalSetBandType, b, 2);
        }

        public void TxCalGetBandType(byte band)
        {
            TxCommand(cmdTxCalGetBandType, band);
        }

        /// <summary>
        /// The band index and the type are read straight from reply bytes 0 and 1.
        /// </summary>
        private void TxCalStoreBandType(byte tx, byte[] data, uint len)
        {
            Tx[tx].Band[data[0]].BandType = data[1];
        }

        /// <summary>
        /// The 3-byte block is the table number and a two-byte threshold.
        /// </summary>
        public void TxCalSetTableReverse(byte table, ushort threshold)
        {
            byte[] b = new byte[3];
            b[0] = table;
            Evrafen.Toolbox.ToBytes(threshold, ref b, 1);
            TxCommand(cmdTxCalSetTableReverse, b, 3);
        }

        public void TxCalGetTableReverse(byte table)
        {
            TxCommand(cmdTxCalGetTableReverse, table);
        }

        /// <summary>
        /// The reply carries the table number in byte 0 and the ushort threshold at offset 1.
        /// </summary>
        private void TxCalStoreTableReverse(byte tx, byte[] data, uint len)
        {
            Table = data[0];
            Threshold = BitConverter.ToUInt16(data, 1);
        }

        /// <summary>
        /// Returns the cached ushort from a reply whose payload starts directly with the value.
        /// </summary>
        public ushort TxGetLastReverse()
        {
            TxCommand(cmdTxGetLastReverse);
            return LastReverse;
        }

        private void TxStoreLastReverse(byte tx, byte[] data, uint len)
        {
            LastReverse = BitConverter.ToUInt16(data, 0);
        }
        #endregion

        #region Not For Use

        /// <summary>
        /// Requests the count, then each transmitter's frequency and global power range, and
        /// formats one string of each per transmitter. The string arrays have two slots, so this
        /// relies on NumXmitters being at most two. Results look like "698.0000-960.0000 MHz" and
        /// "-10.00-30.00 dBm".
        /// </summary>
        public int GetTransmitterInfo()
        {
            double start_mhz = 0;
            double end_mhz = 0;
            short min_power = 0;
            short max_power = 0;
            GetNumXmitters();
            for (byte i = 0; i < NumXmitters; i++)
            {
                GetFrequencyRange(i, ref start_mhz, ref end_mhz);
                TxFreqRangeString[i] = 
                    start_mhz.ToString("F04") + "-" +
                    end_mhz.ToString("F04") + " MHz";
                // The global power range is already divided by 100 when stored. Formatting the
                // short with "F02" therefore gives whole values such as 30 → "30.00".
                GetGlobalPowerRange(i,
                    ref min_power, ref max_power);
                TxPowerRangeString[i] = 
                    min_power.ToString("F02") + "-" +
                    max_power.ToString("F02") + " dBm";
            }
            return NumXmitters;
        }

        /// <summary>
        /// Takes the band count from Tx[TxNum] after the general-info request. If the reply named a
        /// different transmitter, the count used here is the one cached earlier for TxNum. Up to
        /// ten bands fit in BandInfoString.
        /// </summary>
        public int GetBandInfo()
        {
            double min_freq = 0;
            double max_freq = 0;
            TxGetGeneralInfo();
            for (byte i = 0; i < Tx[TxNum].Bands; i++)
            {
                TxGetBandInfo(i);
                min_freq = Tx[TxNum].Band[i].HertzMin / 1e6;
                max_freq = Tx[TxNum].Band[i].HertzMax / 1e6;
                // Labels are numbered from 1. Band 0 with HertzMin 700000000 and HertzMax
                // 800000000 gives "Band 1: 700.0000-800.0000 MHz".
                BandInfoString[i] =
                    "Band " + (i + 1).ToString() + ": " +
                    min_freq.ToString("F04") + "-" +
                    max_freq.ToString("F04") + " MHz";
            }
            return Tx[TxNum].Bands;
        }

        /// <summary>
        /// Reads the array directly. Bands not yet filled return null, and an index outside 0 to 9
        /// throws IndexOutOfRangeException.
        /// </summary>
        public string GetBandInfoString(int band)
        {
            return BandInfoString[band];
        }
        #endregion

        #region Modulation Commands

        #region LTE
        /// <summary>
        /// Each LTE setter sends one code with its value. Each getter sends a code, waits, and
        /// returns the cached field. Replies are decoded only while CurrentModType is MT_LTE.
        /// </summary>
        public void SetLteBandwidth(byte bw)
        {
            ModCommand(cmdLteSetBandwidth, bw);
        }

        public byte GetLteBandwidth()
        {
            ModCommand(cmdLteGetBandwidth);
            return LteBandwidth;
        }

        private void StoreLteBandwidth(byte[] data)
        {
            LteBandwidth = data[0];
        }

        public void SetLteFDD(byte fdd)
        {
            ModCommand(cmdLteSetFDD, fdd);
        }

        public byte GetLteFDD()
        {
            ModCommand(cmdLteGetFDD);
            return LteFDD;
        }

        private void StoreLteFDD(byte[] data)
        {
            LteFDD = data[0];
        }

        public void SetLteExtendedCP(byte cp)
        {
            ModCommand(cmdLteSetExtendedCP, cp);
        }

        public byte GetLteExtendedCP()
        {
            ModCommand(cmdLteGetExtendedCP);
            return LteExtendedCP;
        }

        private void StoreLteExtendedCP(byte[] data)
        {
            LteExtendedCP = data[0];
        }

        public void SetLteDataModType(byte dmt)
        {
            ModCommand(cmdLteSetDataModType, dmt);
        }

        public byte GetLteDataModType()
        {
            ModCommand(cmdLteGetDataModType);
            return LteDataModType;
        }

        private void StoreLteDataModType(byte[] data)
        {
            LteDataModType = data[0];
        }

        public void SetLteTDDCfgNum(byte tcn)
        {
            ModCommand(cmdLteSetTDDConfigNum, tcn);
        }

        public byte GetLteTDDCfgNum()
        {
            ModCommand(cmdLteGetTDDConfigNum);
            return LteTDDCfgNum;
        }

        private void StoreLteTDDCfgNum(byte[] data)
        {
            LteTDDCfgNum = data[0];
        }

        public void SetLteSSC(byte ssc)
        {
            ModCommand(cmdLteSetSpecSubCfg, ssc);
        }

        public byte GetLteSSC()
        {
            ModCommand(cmdLteGetSpecSubCfg);
            return LteSSC;
        }

        private void StoreLteSpecSubCfg(byte[] data)
        {
            LteSSC = data[0];
        }

        /// <summary>
        /// The NID is sent as a two-byte value via the ushort ModCommand overload; it is read back
        /// as a ushort at offset 0.
        /// </summary>
        public void SetLteNID(ushort nid)
        {
            ModCommand(cmdLteSetNID, nid);
        }

        public ushort GetLteNID()
        {
            ModCommand(cmdLteGetNID);
            return LteNID;
        }

        private void StoreLteNID(byte[] data)
        {
            LteNID = BitConverter.ToUInt16(data, 0);
        }

        /// <summary>
        /// Sends the create-data code with no parameters; its reply has no decode case and only
        /// signals ModResponseEvent.
        /// </summary>
        public void LteCreateData()
        {
            ModCommand(cmdLteCreateData);
        }
        #endregion

        #region Umts
        /// <summary>
        /// The UMTS accessors follow the LTE pattern, decoded only while CurrentModType is MT_UMTS.
        /// Scrambling values and the DPD modulation type are one byte; gains, channels and the
        /// spreading factor are two bytes.
        /// </summary>
        public void SetUmtsScramCodeGroup(byte scg)
        {
            ModCommand(cmdUmtsSetScramCodeGroup, scg);
        }

        public byte GetUmtsScramCodeGroup()
        {
            ModCommand(cmdUmtsGetScramCodeGroup);
            return UmtsScramCodeGroup;
        }

        private void StoreUmtsScramCodeGroup(byte[] data)
        {
            UmtsScramCodeGroup = data[0];
        }

        public void SetUmtsPrimaryScramCode(byte psc)
        {
            ModCommand(cmdUmtsSetPrimaryScramCode, psc);
        }

        public byte GetUmtsPrimaryScramCode()
        {
            ModCommand(cmdUmtsGetPrimaryScramCode);
            return UmtsPrimaryScramCode;
        }

        private void StoreUmtsPrimaryScramCode(byte[] data)
        {
            UmtsPrimaryScramCode = data[0];
        }

        public void SetUmtsPcpiGain(ushort gain)
        {
            ModCommand(cmdUmtsSetPcpiGain, gain);
        }

        public ushort GetUmtsPcpiGain()
        {
            ModCommand(cmdUmtsGetPcpiGain);
            return UmtsPcpiGain;
        }

        private void StoreUmtsPcpiGain(byte[] data)
        {
            UmtsPcpiGain = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsScpiGain(ushort gain)
        {
            ModCommand(cmdUmtsSetScpiGain, gain);
        }

        public ushort GetUmtsScpiGain()
        {
            ModCommand(cmdUmtsGetScpiGain);
            return UmtsScpiGain;
        }

        private void StoreUmtsScpiGain(byte[] data)
        {
            UmtsScpiGain = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsPccpGain(ushort gain)
        {
            ModCommand(cmdUmtsSetPccpGain, gain);
        }

        public ushort GetUmtsPccpGain()
        {
            ModCommand(cmdUmtsGetPccpGain);
            return UmtsPccpGain;
        }

        private void StoreUmtsPccpGain(byte[] data)
        {
            UmtsPccpGain = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsDpdGain(ushort gain)
        {
            ModCommand(cmdUmtsSetDpdGain, gain);
        }

        public ushort GetUmtsDpdGain()
        {
            ModCommand(cmdUmtsGetDpdGain);
            return UmtsDpdGain;
        }

        private void StoreUmtsDpdGain(byte[] data)
        {
            UmtsDpdGain = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsPsGain(ushort gain)
        {
            ModCommand(cmdUmtsSetPsGain, gain);
        }

        public ushort GetUmtsPsGain()
        {
            ModCommand(cmdUmtsGetPsGain);
            return UmtsPsGain;
        }

        private void StoreUmtsPsGain(byte[] data)
        {
            UmtsPsGain = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsSsGain(ushort gain)
        {
            ModCommand(cmdUmtsSetSsGain, gain);
        }

        public ushort GetUmtsSsGain()
        {
            ModCommand(cmdUmtsGetSsGain);
            return UmtsSsGain;
        }

        private void StoreUmtsSsGain(byte[] data)
        {
            UmtsSsGain = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsScpiChannel(ushort ch)
        {
            ModCommand(cmdUmtsSetScpiChannel, ch);
        }

        public ushort GetUmtsScpiChannel()
        {
            ModCommand(cmdUmtsGetScpiChannel);
            return UmtsScpiChannel;
        }

        private void StoreUmtsScpiChannel(byte[] data)
        {
            UmtsScpiChannel = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsPccpChannel(ushort ch)
        {
            ModCommand(cmdUmtsSetPccpChannel, ch);
        }

        public ushort GetUmtsPccpChannel()
        {
            ModCommand(cmdUmtsGetPccpChannel);
            return UmtsPccpChannel;
        }

        private void StoreUmtsPccpChannel(byte[] data)
        {
            UmtsPccpChannel = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsDpdChannel(ushort ch)
        {
            ModCommand(cmdUmtsSetDpdChannel, ch);
        }

        public ushort GetUmtsDpdChannel()
        {
            ModCommand(cmdUmtsGetDpdChannel);
            return UmtsDpdChannel;
        }

        private void StoreUmtsDpdChannel(byte[] data)
        {
            UmtsDpdChannel = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsDpdSf(ushort sf)
        {
            ModCommand(cmdUmtsSetDpdSf, sf);
        }

        public ushort GetUmtsDpdSf()
        {
            ModCommand(cmdUmtsGetDpdSf);
            return UmtsDpdSf;
        }

        private void StoreUmtsDpdSf(byte[] data)
        {
            UmtsDpdSf = BitConverter.ToUInt16(data, 0);
        }

        public void SetUmtsDpdModType(byte mt)
        {
            ModCommand(cmdUmtsSetDpdModType, mt);
        }

        public byte GetUmtsDpdModType()
        {
            ModCommand(cmdUmtsGetDpdModType);
            return UmtsDpdModType;
        }

        private void StoreUmtsDpdModType(byte[] data)
        {
            UmtsDpdModType = data[0];
        }

        public void UmtsCreateData()
        {
            ModCommand(cmdUmtsCreateData);
        }
        #endregion

        #region Cdma
        /// <summary>
        /// The frame offset is sent as four bytes through the uint ModCommand overload, a nine-byte
        /// frame in all.
        /// </summary>
        public void SetCdmaFrameOffset(uint frame_offset)
        {
            ModCommand(cmdCdmaSetFrameOffset, frame_offset);
        }

        /// <summary>
        /// Returns the cached offset, which is updated only when CurrentModType is MT_CDMA at the
        /// moment the reply arrives.
        /// </summary>
        public uint GetCdmaFrameOffset()
        {
            ModCommand(cmdCdmaGetFrameOffset);
            return CdmaFrameOffset;
        }

        private void StoreCdmaFrameOffset(byte[] data)
        {
            CdmaFrameOffset = BitConverter.ToUInt32(data, 0);
        }

        public void CdmaCreateData()
        {
            ModCommand(cmdCdmaCreateData);
        }
        /// <summary>
        /// Sends a parameterless code. No decode case exists for it in ProcessCdmaPassThrough, so
        /// the reply only releases ModResponseEvent.
        /// </summary>
        public void CdmaSyncToPps()
        {
            ModCommand(cmdCdmaSyncToPps);
        }

        #endregion

        #endregion
    }
}
