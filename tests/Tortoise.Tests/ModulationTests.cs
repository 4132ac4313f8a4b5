/*
 * Round-trip tests for per-modulation settings. Each test connects, picks a channel through TxNum
 * and a modulation through CurrentModType, writes every setting, then reads them all back. The
 * CreateData and sync calls at the end carry no assertion, so they only have to finish without
 * throwing.
 */
using Xunit;

namespace Tortoise.Tests
{
    public class ModulationTests : ConnectedTests
    {
        [Fact]
        public void LteSettingsAreReadBack()
        {
            Assert.True(tortoise.Connect(0));
            // TxNum and CurrentModType are set before any Set or Get call, since those calls act
            // on this channel and modulation.
            tortoise.TxNum = 0;
            tortoise.CurrentModType = Tortoise.MT_LTE;
            tortoise.SetLteBandwidth(5);
            tortoise.SetLteFDD(1);
            tortoise.SetLteExtendedCP(1);
            tortoise.SetLteDataModType(2);
            tortoise.SetLteTDDCfgNum(6);
            tortoise.SetLteSSC(8);
            tortoise.SetLteNID(503);
            // Every set comes before any get, so a setting that overwrote another one shows up in
            // these reads.
            Assert.Equal(5, tortoise.GetLteBandwidth());
            Assert.Equal(1, tortoise.GetLteFDD());
            Assert.Equal(1, tortoise.GetLteExtendedCP());
            Assert.Equal(2, tortoise.GetLteDataModType());
            Assert.Equal(6, tortoise.GetLteTDDCfgNum());
            Assert.Equal(8, tortoise.GetLteSSC());
            Assert.Equal(503, tortoise.GetLteNID());
            tortoise.LteCreateData();
        }

        [Fact]
        public void UmtsSettingsAreReadBack()
        {
            Assert.True(tortoise.Connect(0));
            // UMTS is tested on channel 1, the channel that reports UMTS as its modulation type.
            tortoise.TxNum = 1;
            tortoise.CurrentModType = Tortoise.MT_UMTS;
            tortoise.SetUmtsScramCodeGroup(3);
            tortoise.SetUmtsPrimaryScramCode(7);
            // The six gains use distinct values from 1001 to 1006, so any two that were swapped
            // would fail.
            tortoise.SetUmtsPcpiGain(1001);
            tortoise.SetUmtsScpiGain(1002);
            tortoise.SetUmtsPccpGain(1003);
            tortoise.SetUmtsDpdGain(1004);
            tortoise.SetUmtsPsGain(1005);
            tortoise.SetUmtsSsGain(1006);
            tortoise.SetUmtsScpiChannel(300);
            tortoise.SetUmtsPccpChannel(301);
            tortoise.SetUmtsDpdChannel(302);
            tortoise.SetUmtsDpdSf(128);
            tortoise.SetUmtsDpdModType(2);
            Assert.Equal(3, tortoise.GetUmtsScramCodeGroup());
            Assert.Equal(7, tortoise.GetUmtsPrimaryScramCode());
            Assert.Equal(1001, tortoise.GetUmtsPcpiGain());
            Assert.Equal(1002, tortoise.GetUmtsScpiGain());
            Assert.Equal(1003, tortoise.GetUmtsPccpGain());
            Assert.Equal(1004, tortoise.GetUmtsDpdGain());
            Assert.Equal(1005, tortoise.GetUmtsPsGain());
            Assert.Equal(1006, tortoise.GetUmtsSsGain());
            Assert.Equal(300, tortoise.GetUmtsScpiChannel());
            Assert.Equal(301, tortoise.GetUmtsPccpChannel());
            Assert.Equal(302, tortoise.GetUmtsDpdChannel());
            Assert.Equal(128, tortoise.GetUmtsDpdSf());
            Assert.Equal(2, tortoise.GetUmtsDpdModType());
            tortoise.UmtsCreateData();
        }

        [Fact]
        public void CdmaFrameOffsetIsReadBack()
        {
            Assert.True(tortoise.Connect(1));
            tortoise.TxNum = 0;
            tortoise.CurrentModType = Tortoise.MT_CDMA;
            // Each of the four bytes of 0x12345678 has a different value, so a byte-order mix-up
            // or a value cut to fewer bytes changes the read-back.
            tortoise.SetCdmaFrameOffset(0x12345678);
            Assert.Equal(0x12345678U, tortoise.GetCdmaFrameOffset());
            tortoise.CdmaCreateData();
            tortoise.CdmaSyncToPps();
        }
    }
}
