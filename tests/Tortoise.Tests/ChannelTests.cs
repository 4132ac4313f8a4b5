/*
 * Checks the per-channel commands end to end. Each test connects to device 0 or 1, selects a
 * channel through TxNum, sends commands and asserts on the Tx fields, band data and return values
 * that the replies fill in. The expected numbers are those the device in stubs/Device.cs starts
 * with or stores. Calibration sets persist there for the whole process and are stored only while a
 * channel is unlocked. The two calibration tests use different channels of device 1, so neither
 * sees the other's writes.
 */
using Xunit;

namespace Tortoise.Tests
{
    public class ChannelTests : ConnectedTests
    {
        /// <summary>
        /// Reads device 0's LTE channel. Its factory calibration splits 2110–2170 MHz into two
        /// bands at (2110 + 2170) / 2 = 2140 MHz, and each band has the channel's full power range
        /// of -1050 to 2350.
        /// </summary>
        [Fact]
        public void ChannelInformation()
        {
            Assert.True(tortoise.Connect(0));
            tortoise.TxNum = 0;
            tortoise.TxGetFirmwareVersion();
            Assert.Equal("PA 1.10", tortoise.Tx[0].FirmwareVersion);
            tortoise.TxGetStatus();
            // The status reply carries 26.5 × 256 = 6784, which divides back to exactly 26.5, so
            // the exact comparison holds.
            Assert.Equal(26.5, tortoise.Tx[0].Temperature);
            Assert.True(tortoise.Tx[0].SynthLock);
            tortoise.TxGetGeneralInfo();
            Assert.True(tortoise.Tx[0].ValidCal);
            Assert.Equal(100000UL, tortoise.Tx[0].HertzStep);
            Assert.Equal(10, tortoise.Tx[0].PowerStep);
            Assert.Equal(2, tortoise.GetBandInfo());
            // Band index 1 is shown one-based as Band 2 and spans the upper half, 2140 to 2170
            // MHz.
            Assert.Equal("Band 2: 2140.0000-2170.0000 MHz", tortoise.GetBandInfoString(1));
            Assert.Equal(-1050, tortoise.Tx[0].Band[1].PowerMin);
            // 2150 MHz lies in band 1, so the device answers with that band's limits.
            tortoise.TxGetPowerRange(2150000000, 0, out short min, out short max);
            Assert.Equal(-1050, min);
            Assert.Equal(2350, max);
            // 3000 MHz is in no band, so the device replies with four zero bytes and max reads 0.
            tortoise.TxGetPowerRange(3000000000, 0, out min, out max);
            Assert.Equal(0, max);
        }

        /// <summary>
        /// Uses device 0's UMTS channel, 1930–1990 MHz, so 1960 MHz is in range.
        /// </summary>
        [Fact]
        public void ChannelFrequencyAndOutput()
        {
            Assert.True(tortoise.Connect(0));
            tortoise.TxNum = 1;
            tortoise.TxSetRfFrequency(1960000000, 1);
            Assert.Equal(1960000000UL, tortoise.Tx[1].Hertz);
            Assert.Equal(1, tortoise.Tx[1].BandType);
            // Zeroing Hertz first shows that the get fills it from the device's reply rather than
            // leaving the value the set put there.
            tortoise.Tx[1].Hertz = 0;
            tortoise.TxGetRfFrequency();
            Assert.Equal(1960000000UL, tortoise.Tx[1].Hertz);
            tortoise.TxTransmitOn(12.5);
            Assert.True(tortoise.Tx[1].On);
            // The 12.5 given above is kept in hundredths, as 1250.
            Assert.Equal(1250, tortoise.Tx[1].PowerLevel);
            tortoise.TxTransmitOff();
            Assert.False(tortoise.Tx[1].On);
            tortoise.TxTransmitOnByAdc(512);
            // The by-ADC forms are checked through a fresh status read, whose flag byte has bit 0
            // set while the channel is on.
            tortoise.TxGetStatus();
            Assert.True(tortoise.Tx[1].On);
            tortoise.TxTransmitOffByAdc();
            tortoise.TxGetStatus();
            Assert.False(tortoise.Tx[1].On);
        }

        /// <summary>
        /// Device 1's channel 1 has no modulation card but keeps a calibration table like any
        /// other. The unlock comes first because sets sent while locked are echoed but not stored.
        /// </summary>
        [Fact]
        public void CalibrationIsReadBackOnceUnlocked()
        {
            Assert.True(tortoise.Connect(1));
            tortoise.TxNum = 1;
            tortoise.TxCalUnLock();
            // Clearing overrides the factory valid flag of 1, since each get returns the latest
            // stored payload.
            tortoise.TxCalClearValid();
            tortoise.TxCalGetValid();
            Assert.False(tortoise.Tx[1].ValidCal);
            tortoise.TxCalSetValid();
            tortoise.TxCalGetValid();
            Assert.True(tortoise.Tx[1].ValidCal);
            tortoise.TxCalSetFrequencyStep(250000);
            tortoise.TxCalGetFrequencyStep();
            Assert.Equal(250000UL, tortoise.Tx[1].HertzStep);
            tortoise.TxCalSetPowerStep(-25);
            tortoise.TxCalGetPowerStep();
            Assert.Equal(-25, tortoise.Tx[1].PowerStep);
            // Band 2 is not in the factory table of two bands, so its values below exist only
            // through these sets.
            tortoise.TxCalSetNumberOfBands(3);
            tortoise.TxCalGetNumberOfBands();
            Assert.Equal(3, tortoise.Tx[1].Bands);

            tortoise.TxCalSetStartFrequency(2, 1880000000);
            tortoise.TxCalSetEndFrequency(2, 1910000000);
            tortoise.TxCalSetCompareFrequency(2, 10000000);
            tortoise.TxCalSetMaxPower(2, 2500);
            tortoise.TxCalSetMinPower(2, -500);
            tortoise.TxCalSetStartTable(2, 7);
            tortoise.TxCalSetNumberOfTables(2, 4);
            tortoise.TxCalSetControlBits(2, 0x0102);
            tortoise.TxCalSetModulus(2, 0x01020304);
            tortoise.TxCalSetSynthType(2, 9);
            tortoise.TxCalSetSynthDataMask(2, 0x0010);
            tortoise.TxCalSetSynthClockMask(2, 0x0020);
            tortoise.TxCalSetSynthSelectMask(2, 0x0040);
            tortoise.TxCalSetSynthWord(2, 4, 0xA1B2C3D4);
            tortoise.TxCalSetBandType(2, 1);
            // The band gets fill Tx[1].Band[2], which is read below.
            tortoise.TxCalGetStartFrequency(2);
            tortoise.TxCalGetEndFrequency(2);
            tortoise.TxCalGetCompareFrequency(2);
            tortoise.TxCalGetMaxPower(2);
            tortoise.TxCalGetMinPower(2);
            tortoise.TxCalGetStartTable(2);
            tortoise.TxCalGetNumberOfTables(2);
            tortoise.TxCalGetControlBits(2);
            tortoise.TxCalGetModulus(2);
            tortoise.TxCalGetSynthType(2);
            tortoise.TxCalGetSynthDataMask(2);
            tortoise.TxCalGetSynthClockMask(2);
            tortoise.TxCalGetSynthSelectMask(2);
            tortoise.TxCalGetSynthWord(2, 4);
            tortoise.TxCalGetBandType(2);
            Evrafen.Rf.TxBand band = tortoise.Tx[1].Band[2];
            Assert.Equal(1880000000UL, band.HertzMin);
            Assert.Equal(1910000000UL, band.HertzMax);
            Assert.Equal(10000000UL, band.HertzCompare);
            Assert.Equal(2500, band.PowerMax);
            Assert.Equal(-500, band.PowerMin);
            Assert.Equal(7, band.StartTable);
            Assert.Equal(4, band.TableCount);
            Assert.Equal(0x0102, band.ControlBits);
            Assert.Equal(0x01020304U, band.Modulus);
            Assert.Equal(9, band.SynthType);
            Assert.Equal(0x0010, band.SynthDataMask);
            Assert.Equal(0x0020, band.SynthClockMask);
            Assert.Equal(0x0040, band.SynthSelectMask);
            Assert.Equal(0xA1B2C3D4U, band.SynthWord[4]);
            Assert.Equal(1, band.BandType);
            // GetBandInfo now reports the three bands set above, and index 2 is labelled Band 3.
            Assert.Equal(3, tortoise.GetBandInfo());
            Assert.Equal("Band 3: 1880.0000-1910.0000 MHz", tortoise.GetBandInfoString(2));

            // Unlike the band gets, the table gets return their values; the reverse read is
            // checked through Threshold.
            tortoise.TxCalSetTableFrequency(3, 1895000000);
            tortoise.TxCalSetTableNEntries(3, 12);
            tortoise.TxCalSetTableEntryPower(3, 5, -150);
            tortoise.TxCalSetTableEntryADC(3, 5, 777);
            tortoise.TxCalSetTableReverse(3, 300);
            // 1895000000 Hz reads back as 1895.0, in MHz.
            Assert.Equal(1895.0, tortoise.TxCalGetTableFrequency(3));
            Assert.Equal(12, tortoise.TxCalGetTableNEntries(3));
            Assert.Equal(-150, tortoise.TxCalGetTableEntryPower(3, 5));
            Assert.Equal(777, tortoise.TxCalGetTableEntryADC(3, 5));
            tortoise.TxCalGetTableReverse(3);
            Assert.Equal(300, tortoise.Threshold);
            // The last reverse reads 25 only while the channel is on and 0 while it is off, so the
            // channel is switched on first.
            tortoise.TxTransmitOn(10);
            Assert.NotEqual(0, tortoise.TxGetLastReverse());
            tortoise.TxTransmitOff();
            tortoise.TxCalLock();
        }

        /// <summary>
        /// Locks channel 0 of device 1 first, so the sets below must be dropped. The device still
        /// echoes them, so only a read-back shows that nothing changed.
        /// </summary>
        [Fact]
        public void CalibrationSetWhileLockedChangesNothing()
        {
            Assert.True(tortoise.Connect(1));
            tortoise.TxNum = 0;
            tortoise.TxCalLock();
            tortoise.TxCalSetNumberOfBands(5);
            tortoise.TxCalGetNumberOfBands();
            // 2 is the factory band count, and 869 MHz is the factory start of band 0 for this
            // CDMA channel, which spans 869–894 MHz.
            Assert.Equal(2, tortoise.Tx[0].Bands);
            tortoise.TxCalSetStartFrequency(0, 800000000);
            tortoise.TxCalGetStartFrequency(0);
            Assert.Equal(869000000UL, tortoise.Tx[0].Band[0].HertzMin);
        }
    }
}
