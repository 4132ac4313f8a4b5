/*
 * Tests for the Tortoise device class that share one device connection, so the tests run one after
 * another. Each test class derives from ConnectedTests, which gives every test a new Tortoise and
 * disconnects it afterwards. Most tests connect to device 0 or 1, change settings, then read them
 * back or read status. Two tests use no device at all: one passes a raw status record straight to
 * ProcessRecord, and one builds Transmitter objects directly.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Evrafen.Rf;
using Xunit;

// A device opens once at a time, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tortoise.Tests
{
    /// <summary>
    /// Each test gets its own Tortoise and disconnects it at the end, so the device is free again.
    /// </summary>
    public abstract class ConnectedTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own Tortoise,
        /// and Dispose below runs after each one.
        /// </summary>
        protected Tortoise tortoise = new Tortoise();

        public void Dispose()
        {
            // xUnit calls Dispose even when an assertion fails partway through, so a failed test
            // doesn't leave the device open for the next one.
            tortoise.Disconnect();
        }
    }

    public class DeviceTests : ConnectedTests
    {
        [Fact]
        public void ConnectOpensTheDeviceUntilDisconnect()
        {
            // Connect with no argument succeeds. While this instance stays connected, a second
            // Tortoise can't open device 0.
            Assert.True(tortoise.Connect());
            Assert.False(new Tortoise().Connect(0));
            tortoise.Disconnect();
            // After Disconnect, the same instance can open another device index. After that index
            // is released, device 0 opens again.
            Assert.True(tortoise.Connect(1));
            tortoise.Disconnect();
            Assert.True(tortoise.Connect(0));
            // Index 2 fails to open. Dispose releases device 0 when the test ends.
            Assert.False(new Tortoise().Connect(2));
        }

        [Fact]
        public void RepliesThatArriveBeforeWriteReturnsAreKept()
        {
            Assert.True(tortoise.Connect(0));
            tortoise.TxNum = 0;
            tortoise.CurrentModType = Tortoise.MT_LTE;
            // The 100 latency makes replies land before Write returns, which is the case this test
            // covers.
            FTD2XX.WriteLatency = 100;
            try
            {
                // The four round trips below must finish in under two seconds in total. A request
                // that went on waiting for a reply it had already received would push the time
                // past that bound.
                Stopwatch watch = Stopwatch.StartNew();
                Assert.Equal("TTX 2.04", tortoise.GetFirmwareVersion());
                // The reply is stored in Tx[TxNum], here Tx[0], instead of being returned.
                tortoise.TxGetFirmwareVersion();
                Assert.Equal("PA 1.10", tortoise.Tx[0].FirmwareVersion);
                // The LTE calls act on the channel and modulation chosen through TxNum and
                // CurrentModType above.
                tortoise.SetLteSSC(8);
                Assert.Equal(8, tortoise.GetLteSSC());
                // A reply that was in before Write returned still releases the wait at once.
                Assert.InRange(watch.ElapsedMilliseconds, 0, 1999);
            }
            finally
            {
                // Reset in finally so that a failed assertion doesn't leave the latency set for
                // later tests in the same process.
                FTD2XX.WriteLatency = 0;
            }
        }

        [Fact]
        public void InitializeReadsTheDeviceIdentity()
        {
            Assert.True(tortoise.Connect(1));
            // Initialize fills the FirmwareVersion and SerialNumber properties, and these must
            // match fresh queries to the device.
            tortoise.Initialize();
            Assert.Equal("TTX 2.04", tortoise.FirmwareVersion);
            Assert.Equal("TX0002", tortoise.SerialNumber);
            Assert.Equal("TTX 2.04", tortoise.GetFirmwareVersion());
            Assert.Equal("TX0002", tortoise.GetSerialNumber());
            Assert.Equal("Tortoise Tx", tortoise.GetProductName());
        }

        [Fact]
        public void WrittenSerialNumberIsReadBack()
        {
            Assert.True(tortoise.Connect(0));
            // A four-character value is written first and a six-character one second. The
            // read-backs show the shorter one isn't padded and the longer one isn't cut.
            tortoise.WriteSerialNumber("AB12");
            Assert.Equal("AB12", tortoise.GetSerialNumber());
            tortoise.WriteSerialNumber("TX0001");
            Assert.Equal("TX0001", tortoise.GetSerialNumber());
        }

        [Fact]
        public void TransmitterRangesComeInDbmAndHundredths()
        {
            Assert.True(tortoise.Connect(0));
            double startMhz = 0, endMhz = 0;
            short min = 0, max = 0;
            // Device 0 reports two transmitters, so channel indices 0 and 1 are valid below.
            Assert.Equal(2, tortoise.GetNumXmitters());
            tortoise.GetFrequencyRange(1, ref startMhz, ref endMhz);
            Assert.Equal(1930.0, startMhz);
            Assert.Equal(1990.0, endMhz);
            // Per-band power limits come back in hundredths of a dBm, so -1050 is -10.50 dBm and
            // 2350 is 23.50 dBm.
            tortoise.GetPowerRange(0, 2140000000, 1, ref min, ref max);
            Assert.Equal(-1050, min);
            Assert.Equal(2350, max);
            // Global limits are divided down to whole dBm, toward zero for a negative limit.
            tortoise.GetGlobalPowerRange(0, ref min, ref max);
            Assert.Equal(-10, min);
            Assert.Equal(23, max);
            // Returns the transmitter count and fills the range strings, with four decimals for
            // MHz and two for dBm.
            Assert.Equal(2, tortoise.GetTransmitterInfo());
            Assert.Equal("2110.0000-2170.0000 MHz", tortoise.TxFreqRangeString[0]);
            // Transmitter 0 shows 23.00, not the 23.50 band limit read above.
            Assert.Equal("-10.00-23.00 dBm", tortoise.TxPowerRangeString[0]);
            Assert.Equal("-10.00-30.00 dBm", tortoise.TxPowerRangeString[1]);
        }

        [Fact]
        public void ModulationTypeOfAChannel()
        {
            Assert.True(tortoise.Connect(0));
            // Channel 1 reports UMTS, while channel 0 reports LTE below. Both the type number and
            // its name come back through out parameters.
            tortoise.GetModulationType(1, out byte type, out string name);
            Assert.Equal(Tortoise.MT_UMTS, type);
            Assert.Equal("UMTS", name);
            tortoise.TxNum = 0;
            // The result is stored in Tx[TxNum] instead of being returned.
            tortoise.TxGetModulationType();
            Assert.Equal(Tortoise.MT_LTE, tortoise.Tx[0].ModulationType);
        }

        [Fact]
        public void TransmitParametersAndSwitch()
        {
            Assert.True(tortoise.Connect(0));
            // Frequency is in Hz and power is in hundredths of a dBm, so 2000 is 20.00 dBm. The
            // last argument comes back as modOn.
            tortoise.SetXmitParms(1, 1960000000, 2000, 1);
            tortoise.GetXmitParms(1, out ulong hz, out short power, out byte modOn);
            Assert.Equal(1960000000UL, hz);
            Assert.Equal(2000, power);
            Assert.Equal(1, modOn);
            // GetStatus is called after each switch so that Tx[1].Status is read fresh from the
            // device.
            tortoise.SetXmit(1, 1);
            tortoise.GetStatus();
            Assert.True(tortoise.Tx[1].Status.On);
            tortoise.SetXmit(1, 0);
            tortoise.GetStatus();
            Assert.False(tortoise.Tx[1].Status.On);
        }

        [Fact]
        public void StatusFillsEachChannel()
        {
            Assert.True(tortoise.Connect(1));
            tortoise.SetXmit(0, 1);
            tortoise.SetXmit(1, 0);
            tortoise.GetStatus();
            Assert.True(tortoise.Tx[0].Status.Valid);
            Assert.Equal(26.5, tortoise.Tx[0].Status.Celsius);
            Assert.Equal(1.5, tortoise.Tx[0].Status.PaAmperes);
            Assert.True(tortoise.Tx[1].Status.Valid);
            Assert.False(tortoise.Tx[1].Status.On);
            // A channel that is switched off reports zero PA current.
            Assert.Equal(0, tortoise.Tx[1].Status.PaAmperes);
            // Switched back off so device 1 isn't left transmitting for later tests.
            tortoise.SetXmit(0, 0);
        }

        [Fact]
        public void StatusFlagBitsAndSignedReadings()
        {
            // The bytes go to ProcessRecord with no connection, so this checks decoding alone. It
            // covers the flag bits, a negative temperature, and a channel marked not valid even
            // though its On flag is set.
            byte[] data = { 1, 0x0E, 0x00, 0xFB, 0x80, 0x01, 0, 0x01, 0x80, 0x1A, 0, 0 };
            tortoise.ProcessRecord(Tortoise.cmdGetStatus, data, 12);
            TxStatus first = tortoise.Tx[0].Status;
            Assert.False(first.On);
            Assert.True(first.ReversePowerWarn && first.SynthUnlocked && first.PowerUnlocked);
            Assert.Equal(-5.0, first.Celsius);
            Assert.Equal(1.5, first.PaAmperes);
            TxStatus second = tortoise.Tx[1].Status;
            Assert.False(second.Valid);
            Assert.True(second.On);
            Assert.False(second.ReversePowerWarn || second.SynthUnlocked || second.PowerUnlocked);
            Assert.Equal(26.5, second.Celsius);
        }

        [Fact]
        public void MiscSettingsAreReadBack()
        {
            Assert.True(tortoise.Connect(0));
            // The first round sets the middle flag opposite to its neighbours, and the second
            // round flips all three. A swapped or shared bit would fail one of the two rounds.
            tortoise.SetMiscSettings(1, 0, 1);
            tortoise.GetMiscSettings();
            Assert.True(tortoise.KeyBeeps);
            Assert.False(tortoise.ReversePowerShutdown);
            Assert.True(tortoise.PowerOnResume);
            tortoise.SetMiscSettings(0, 1, 0);
            tortoise.GetMiscSettings();
            Assert.False(tortoise.KeyBeeps);
            Assert.True(tortoise.ReversePowerShutdown);
            Assert.False(tortoise.PowerOnResume);
        }

        [Fact]
        public void GpsReportsArriveWhileReporting()
        {
            Assert.True(tortoise.Connect(1));
            tortoise.GpsReporting(true);
            // Waits at most 200 × 10 ms, about two seconds, and stops early once Sentence is no
            // longer empty.
            for (int i = 0; i < 200 && tortoise.GpsData.Sentence == ""; i++)
            {
                Thread.Sleep(10);
            }
            // Turned off before the asserts so reporting stops whatever the outcome.
            tortoise.GpsReporting(false);
            Assert.StartsWith("$GPGGA,", tortoise.GpsData.Sentence);
            // An NMEA sentence ends in '*' followed by a two-digit hex checksum.
            Assert.Matches(@"\*[0-9A-F]{2}$", tortoise.GpsData.Sentence);
        }

        [Fact]
        public void BandsBuildFreshBandsAndCalTablesHoldTwentyEntries()
        {
            Transmitter transmitter = new Transmitter();
            transmitter.Bands = 3;
            transmitter.Band[2].HertzMin = 5;
            // Assigning the same count again still builds new bands, which the HertzMin reset to 0
            // shows.
            transmitter.Bands = 3;
            Assert.Equal(3, transmitter.Band.Length);
            Assert.Equal(0UL, transmitter.Band[2].HertzMin);
            Assert.Equal(TxBand.SYNTHWORDS, transmitter.Band[2].SynthWord.Length);
            // CreateCalTable is static. The new table starts at frequency 0 and holds 20 entries.
            TxCalTable table = Transmitter.CreateCalTable();
            Assert.Equal(0UL, table.Frequency);
            Assert.Equal(20, table.Entry.Length);
        }
    }
}
