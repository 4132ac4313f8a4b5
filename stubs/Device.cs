// Stand-in for the two-channel transmitter behind each FTDI device (stubs/FTD2XX.cs), which
// cannot be had here. It reads frames with the project's EVRAFENParser and answers every command
// it knows with one record; a command it does not know gets no reply. Device 0 has an LTE card on
// channel 0 and a UMTS card on channel 1, device 1 a CDMA card on channel 0 and none on channel 1.
// Its state lasts as long as the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Evrafen.Connection;
using static Tortoise.Tortoise;

public class Device
{
    private class Channel
    {
        public ulong StartHz, EndHz;
        public short PowerMin, PowerMax;    // hundredths of dBm
        public byte ModulationType;
        public string ModulationName;
        public byte[] XmitParms = new byte[8];  // [hz 5][power 2][mod]
        public byte[] RfFrequency = new byte[6];    // [hz 5][band type]
        public bool On;
        public bool CalUnlocked;
        // Every calibration set payload, behind its set id, oldest first.
        public List<byte[]> Cal = new List<byte[]>();
        public Dictionary<byte, byte[]> Module = new Dictionary<byte, byte[]>();

        public Channel(ulong startHz, ulong endHz, short powerMin, short powerMax, byte type, string name)
        {
            StartHz = startHz;
            EndHz = endHz;
            PowerMin = powerMin;
            PowerMax = powerMax;
            ModulationType = type;
            ModulationName = name;
            // Factory calibration: valid, 100 kHz and 0.1 dB steps, two bands splitting the range.
            ulong middleHz = (startHz + endHz) / 2;
            Cal.Add(Join(new byte[] { cmdTxCalSetValid, 1 }));
            Cal.Add(Join(new byte[] { cmdTxCalSetFrequencyStep }, Hertz(100000)));
            Cal.Add(Join(new byte[] { cmdTxCalSetPowerStep }, BitConverter.GetBytes((short)10)));
            Cal.Add(Join(new byte[] { cmdTxCalSetNumberOfBands, 2 }));
            for (byte band = 0; band < 2; band++)
            {
                Cal.Add(Join(new byte[] { cmdTxCalSetStartFrequency, band }, Hertz(band == 0 ? startHz : middleHz)));
                Cal.Add(Join(new byte[] { cmdTxCalSetEndFrequency, band }, Hertz(band == 0 ? middleHz : endHz)));
                Cal.Add(Join(new byte[] { cmdTxCalSetMinPower, band }, BitConverter.GetBytes(powerMin)));
                Cal.Add(Join(new byte[] { cmdTxCalSetMaxPower, band }, BitConverter.GetBytes(powerMax)));
            }
        }

        // The latest payload of a calibration set whose leading bytes are key, else key and zeros.
        public byte[] CalValue(byte set, byte[] key)
        {
            for (int i = Cal.Count - 1; i >= 0; i--)
            {
                byte[] payload = Cal[i].Skip(1).ToArray();
                if (Cal[i][0] == set && payload.Length >= key.Length && payload.Take(key.Length).SequenceEqual(key))
                    return payload;
            }
            byte[] value = new byte[Math.Max(6, key.Length)];
            key.CopyTo(value, 0);
            return value;
        }
    }

    // Per modulation card: its set commands, how far each get id lies from its set id, and the
    // commands that are only acknowledged.
    private static readonly Dictionary<byte, Tuple<byte[], int, byte[]>> Cards = new Dictionary<byte, Tuple<byte[], int, byte[]>>
    {
        [MT_LTE] = Tuple.Create(new byte[] { cmdLteSetBandwidth, cmdLteSetFDD, cmdLteSetExtendedCP,
            cmdLteSetDataModType, cmdLteSetTDDConfigNum, cmdLteSetSpecSubCfg, cmdLteSetNID }, -1,
            new byte[] { cmdLteCreateData }),
        [MT_UMTS] = Tuple.Create(new byte[] { cmdUmtsSetScramCodeGroup, cmdUmtsSetPrimaryScramCode,
            cmdUmtsSetPcpiGain, cmdUmtsSetScpiGain, cmdUmtsSetPccpGain, cmdUmtsSetDpdGain, cmdUmtsSetPsGain,
            cmdUmtsSetSsGain, cmdUmtsSetScpiChannel, cmdUmtsSetPccpChannel, cmdUmtsSetDpdChannel,
            cmdUmtsSetDpdSf, cmdUmtsSetDpdModType }, -1, new byte[] { cmdUmtsCreateData }),
        [MT_CDMA] = Tuple.Create(new byte[] { cmdCdmaSetFrameOffset }, 1,
            new byte[] { cmdCdmaSyncToPps, cmdCdmaCreateData })
    };

    private EVRAFENParser Parser = new EVRAFENParser();
    private Channel[] Channels;
    private byte[] Serial;
    private byte[] MiscSettings = new byte[3];
    private bool GpsReporting;
    private DateTime NextReport;

    public Device(int number)
    {
        Serial = Encoding.ASCII.GetBytes("TX000" + (number + 1));
        if (number == 0)
        {
            Channels = new Channel[] { new Channel(2110000000, 2170000000, -1050, 2350, MT_LTE, "LTE"),
                new Channel(1930000000, 1990000000, -1000, 3000, MT_UMTS, "UMTS") };
        }
        else
        {
            Channels = new Channel[] { new Channel(869000000, 894000000, -1000, 2700, MT_CDMA, "CDMA"),
                new Channel(1805000000, 1880000000, -1000, 2700, MT_NONE, "None") };
        }
    }

    // Takes the bytes the host wrote and gives back the bytes of the replies.
    public byte[] Receive(byte[] buffer, int count)
    {
        List<byte> output = new List<byte>();
        foreach (RecordEventArgs record in Parser.Parse(buffer, count))
        {
            Answer((byte)record.ID, record.Data, output);
        }
        return output.ToArray();
    }

    // A GPS report once a second while reporting is on.
    public byte[] Poll()
    {
        List<byte> output = new List<byte>();
        if (GpsReporting && DateTime.UtcNow >= NextReport)
        {
            Report(output);
        }
        return output.ToArray();
    }

    private void Answer(byte id, byte[] data, List<byte> output)
    {
        byte[] reply;
        switch (id)
        {
            case cmdGetFirmwareVersion:
                reply = Encoding.ASCII.GetBytes("TTX 2.04\0\0");
                break;
            case cmdGetSerialNumber:
                reply = Serial;
                break;
            case cmdWriteSerialNumber:
                Serial = data.Skip(4).Take(6).ToArray();
                reply = data;
                break;
            case cmdGetNumXmitters:
                reply = new byte[] { (byte)Channels.Length };
                break;
            case cmdGetFrequencyRange:
                reply = Join(new byte[] { data[0] }, Hertz(Channels[data[0]].StartHz), Hertz(Channels[data[0]].EndHz));
                break;
            case cmdGetPowerRange:
                reply = Join(data, BitConverter.GetBytes(Channels[data[0]].PowerMin), BitConverter.GetBytes(Channels[data[0]].PowerMax));
                break;
            case cmdGetGlobalPowerRange:
                reply = Join(new byte[] { data[0] }, BitConverter.GetBytes(Channels[data[0]].PowerMin), BitConverter.GetBytes(Channels[data[0]].PowerMax));
                break;
            case cmdGetModulationType:
                reply = Join(new byte[] { data[0], Channels[data[0]].ModulationType }, Encoding.ASCII.GetBytes(Channels[data[0]].ModulationName));
                break;
            case cmdSetXmitParms:
                Channels[data[0]].XmitParms = data.Skip(1).ToArray();
                reply = data;
                break;
            case cmdGetXmitParms:
                reply = Join(new byte[] { data[0] }, Channels[data[0]].XmitParms);
                break;
            case cmdSetXmit:
                Channels[data[0]].On = data[1] != 0;
                reply = data;
                break;
            case cmdGetStatus:
                reply = Join(Channels.Select(c => Join(new byte[] { 1 }, ChannelStatus(c))).ToArray());
                break;
            case cmdGetMiscSettings:
                reply = MiscSettings;
                break;
            case cmdSetMiscSettings:
                MiscSettings = data;
                reply = data;
                break;
            case cmdGpsReporting:
                GpsReporting = data[0] != 0;
                Reply(output, id, data);
                if (GpsReporting)
                {
                    Report(output);
                }
                return;
            case cmdPassThrough:
                AnswerChannel(data[0], data[1], data.Skip(2).ToArray(), output);
                return;
            default:
                return;
        }
        Reply(output, id, reply);
    }

    private void AnswerChannel(byte tx, byte command, byte[] parms, List<byte> output)
    {
        Channel c = Channels[tx];
        byte[] reply;
        switch (command)
        {
            case cmdTxGetFirmwareVersion:
                reply = Encoding.ASCII.GetBytes("PA 1.10\0");
                break;
            case cmdTxGetStatus:
                reply = ChannelStatus(c);
                break;
            case cmdTxSetRfFrequency:
                c.RfFrequency = parms;
                reply = parms;
                break;
            case cmdTxGetRfFrequency:
                reply = c.RfFrequency;
                break;
            case cmdTxSetRfOutput:
            case cmdTxSetRfOutputByAdc:
                c.On = parms[0] != 0;
                reply = parms;
                break;
            case cmdTxGetGeneralInfo:
                reply = Join(c.CalValue(cmdTxCalSetValid, new byte[0]).Take(1).ToArray(),
                    c.CalValue(cmdTxCalSetFrequencyStep, new byte[0]).Take(5).ToArray(),
                    c.CalValue(cmdTxCalSetPowerStep, new byte[0]).Take(2).ToArray(),
                    c.CalValue(cmdTxCalSetNumberOfBands, new byte[0]).Take(1).ToArray());
                break;
            case cmdTxGetBandInfo:
                reply = Join(new byte[] { parms[0] }, BandValue(c, cmdTxCalSetStartFrequency, parms[0], 5),
                    BandValue(c, cmdTxCalSetEndFrequency, parms[0], 5), BandValue(c, cmdTxCalSetMinPower, parms[0], 2),
                    BandValue(c, cmdTxCalSetMaxPower, parms[0], 2));
                break;
            case cmdTxGetModulationType:
                reply = new byte[] { c.ModulationType };
                break;
            case cmdTxGetPowerRange:
                reply = new byte[4];
                ulong hz = Evrafen.Toolbox.ToUInt64(parms, 0, 5);
                for (byte band = 0; band < c.CalValue(cmdTxCalSetNumberOfBands, new byte[0])[0]; band++)
                {
                    if (hz >= Evrafen.Toolbox.ToUInt64(BandValue(c, cmdTxCalSetStartFrequency, band, 5), 0, 5)
                        && hz <= Evrafen.Toolbox.ToUInt64(BandValue(c, cmdTxCalSetEndFrequency, band, 5), 0, 5))
                    {
                        reply = Join(BandValue(c, cmdTxCalSetMinPower, band, 2), BandValue(c, cmdTxCalSetMaxPower, band, 2));
                        break;
                    }
                }
                break;
            case cmdTxModPassThrough:
                AnswerModule(c, tx, parms[0], parms.Skip(1).ToArray(), output);
                return;
            case cmdTxCalUnlock:
                c.CalUnlocked = parms[0] == 0xFF && Encoding.ASCII.GetString(parms, 1, 4) == "SAKE";
                reply = parms;
                break;
            case cmdTxGetLastReverse:
                reply = BitConverter.GetBytes((ushort)(c.On ? 25 : 0));
                break;
            default:
                if (command < cmdTxCalSetValid || command > cmdTxCalGetTableReverse)
                    return;
                if ((command - cmdTxCalSetValid) % 2 == 0)
                {
                    // A set: stored only while calibration is unlocked, answered either way.
                    if (c.CalUnlocked)
                    {
                        c.Cal.Add(Join(new byte[] { command }, parms));
                    }
                    reply = parms;
                }
                else
                {
                    reply = c.CalValue((byte)(command - 1), parms);
                }
                break;
        }
        Reply(output, cmdPassThrough, new byte[] { tx, command }, reply);
    }

    private void AnswerModule(Channel c, byte tx, byte command, byte[] value, List<byte> output)
    {
        Tuple<byte[], int, byte[]> card;
        if (!Cards.TryGetValue(c.ModulationType, out card))
            return;
        byte[] reply;
        if (card.Item1.Contains(command))
        {
            c.Module[command] = value;
            reply = value;
        }
        else if (card.Item1.Contains((byte)(command - card.Item2)))
        {
            if (!c.Module.TryGetValue((byte)(command - card.Item2), out reply))
            {
                reply = new byte[4];
            }
        }
        else if (card.Item3.Contains(command))
        {
            reply = new byte[0];
        }
        else
        {
            return;
        }
        Reply(output, cmdPassThrough, new byte[] { tx, cmdTxModPassThrough, command }, reply);
    }

    // [flags, bit 0 = on][°C × 256][A × 256]; no current flows while the channel is off.
    private static byte[] ChannelStatus(Channel c)
    {
        return Join(new byte[] { (byte)(c.On ? 1 : 0) }, BitConverter.GetBytes((ushort)(26.5 * 256)),
            BitConverter.GetBytes((ushort)(c.On ? 1.5 * 256 : 0)));
    }

    // The value of a band's calibration set, without the echoed band byte.
    private static byte[] BandValue(Channel c, byte set, byte band, int count)
    {
        return c.CalValue(set, new byte[] { band }).Skip(1).Take(count).ToArray();
    }

    // An NMEA GGA sentence at a fixed position and the current UTC time.
    private void Report(List<byte> output)
    {
        DateTime now = DateTime.UtcNow;
        NextReport = now.AddSeconds(1);
        string body = "GPGGA," + now.ToString("HHmmss.ff", CultureInfo.InvariantCulture) +
            ",4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,";
        byte sum = 0;
        foreach (char ch in body)
        {
            sum ^= (byte)ch;
        }
        Reply(output, rspGpsReport, Encoding.ASCII.GetBytes("$" + body + "*" + sum.ToString("X2") + "\r\n"));
    }

    private void Reply(List<byte> output, byte id, params byte[][] parts)
    {
        byte[] record = Join(new byte[] { id }, Join(parts), new byte[1]);
        output.AddRange(Parser.Pack(record, (uint)record.Length));
    }

    private static byte[] Hertz(ulong hz)
    {
        byte[] b = new byte[5];
        Evrafen.Toolbox.ClipUInt64(hz, ref b, 0, 5);
        return b;
    }

    private static byte[] Join(params byte[][] parts)
    {
        return parts.SelectMany(part => part).ToArray();
    }
}
