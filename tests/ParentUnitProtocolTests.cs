/*
 * Checks the parent unit's text protocol: a frame is Prefix, comma-separated fields and Suffix,
 * with a two-digit command code first. CreateReceiveData finds a frame inside surrounding text and
 * returns whether a whole frame was found plus the parsed reply, with null data for code 77 or 02
 * and for a wrongly sized history reply.
 */
using System;
using RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;
using Xunit;

namespace RadarTypeLiquidLevelGauge.Tests
{
    public class ParentUnitProtocolTests
    {
        private static string Frame(string data) => BaseData.Prefix + data + BaseData.Suffix;

        [Fact]
        public void LiquidLevelReplyGivesEachUnitsLevel()
        {
            // Noise around the frame is skipped. After 01 each unit has four fields: ID, rate,
            // failed count and a success flag, so 0003 has 2 failures and flag 0.
            var (accepted, data) = BaseData.CreateReceiveData("noise" + Frame("01,0002,55,0,1,0003,80,2,0") + "rest");

            Assert.True(accepted);
            var reply = Assert.IsType<GetLiquidLevelResponseData>(data);
            Assert.Equal(2, reply.Items.Length);
            Assert.Equal("0002", reply.Items[0].Id);
            Assert.Equal(55, reply.Items[0].RemainingRate);
            Assert.True(reply.Items[0].IsCommunicationSuccessful);
            Assert.Equal(2, reply.Items[1].CommunicationFailedCount);
            Assert.False(reply.Items[1].IsCommunicationSuccessful);
        }

        [Fact]
        public void LiquidLevelReplyDropsBadUnitsAndBadlySizedReplies()
        {
            // Units are checked one by one: 10000 and 'abc' drop their unit, 9999 is kept.
            var (_, outOfRange) = BaseData.CreateReceiveData(Frame("01,0002,10000,0,1,0003,abc,0,1,0004,9999,0,1"));
            Assert.Equal(new[] { "0004" }, Array.ConvertAll(((GetLiquidLevelResponseData)outOfRange).Items, n => n.Id));

            // Five fields after 01 are not a multiple of four, so no unit is returned.
            var (_, badSize) = BaseData.CreateReceiveData(Frame("01,0002,55,0,1,0003"));
            Assert.Empty(((GetLiquidLevelResponseData)badSize).Items);
        }

        [Fact]
        public void HistoryReplyGivesTheReadings()
        {
            // After 05: read flag, unit ID, then eight fields per reading, starting with year,
            // month, day, hour, minute, second and ending with the rate.
            var (accepted, data) = BaseData.CreateReceiveData(Frame("05,1,0002,2024,3,5,10,15,0,2,70,2024,3,5,10,30,0,2,65"));

            Assert.True(accepted);
            var reply = Assert.IsType<GetMeasurementHistoryResponseData>(data);
            Assert.True(reply.IsReadSuccessful);
            Assert.Equal(2, reply.Items.Length);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 15, 0), reply.Items[0].MeasurementDateTime);
            Assert.Equal(70, reply.Items[0].RemainingRate);
            Assert.Equal(65, reply.Items[1].RemainingRate);
        }

        [Fact]
        public void HistoryReplyReportsReadErrorsBadRowsAndBadSizes()
        {
            // Flag 0 means a failed read with no readings; the row also has February 30.
            var (_, failed) = BaseData.CreateReceiveData(Frame("05,0,0002,2024,2,30,10,15,0,2,70"));
            var reply = (GetMeasurementHistoryResponseData)failed;
            Assert.False(reply.IsReadSuccessful);
            Assert.Empty(reply.Items);

            // A reading cut short still makes a whole frame, but the data is null, unlike the
            // level reply's empty list.
            var (accepted, badSize) = BaseData.CreateReceiveData(Frame("05,1,0002,2024,3,5"));
            Assert.True(accepted);
            Assert.Null(badSize);

            // A bare 05 counts as a successful read with no readings.
            var (_, empty) = BaseData.CreateReceiveData(Frame("05"));
            var emptyReply = (GetMeasurementHistoryResponseData)empty;
            Assert.True(emptyReply.IsReadSuccessful);
            Assert.Empty(emptyReply.Items);
            Assert.Contains("IsReadSuccessful: True", emptyReply.ToString());
        }

        [Fact]
        public void DebugLogReplyKeepsTheTextAfterTheCommand()
        {
            // The message keeps everything after the code, including the leading comma.
            var (accepted, data) = BaseData.CreateReceiveData(Frame("99,unit 2,timeout"));

            Assert.True(accepted);
            Assert.Equal(",unit 2,timeout", Assert.IsType<GetDebugLogResponseData>(data).Message);
        }

        [Fact]
        public void IncompleteAndUnknownFramesGiveNoData()
        {
            // Without Suffix, without Prefix, or empty: not a frame.
            Assert.Equal((false, (BaseData)null), BaseData.CreateReceiveData(BaseData.Prefix + "01,0002,55"));
            Assert.Equal((false, (BaseData)null), BaseData.CreateReceiveData("01,0002,55,0,1" + BaseData.Suffix));
            Assert.Equal((false, (BaseData)null), BaseData.CreateReceiveData(string.Empty));
            Assert.Equal((true, (BaseData)null), BaseData.CreateReceiveData(Frame("77,1")));
            Assert.Equal((true, (BaseData)null), BaseData.CreateReceiveData(Frame("02,0002,1")));
        }

        [Fact]
        public void RequestsAreFramedWithTheirCommandAndData()
        {
            Assert.Equal(Frame("01"), new GetLiquidLevelRequestData().ToSendString());
            // Digital output sends 1 for on and 0 for off.
            Assert.Equal(Frame("02,0002,1"), new DigitalOutputRequestData("0002", true).ToSendString());
            Assert.Equal(Frame("02,0002,0"), new DigitalOutputRequestData("0002", false).ToSendString());
            Assert.Equal(Frame("03"), new PairingChildUnitRequestData().ToSendString());
            // Times go out unpadded as year, month, day, hour, minute, second, each followed by 2.
            Assert.Equal(Frame("05,0002,2024,3,5,9,5,7,2,2024,3,5,10,5,7,2"),
                new GetMeasurementHistoryRequestData("0002", new DateTime(2024, 3, 5, 9, 5, 7), new DateTime(2024, 3, 5, 10, 5, 7)).ToSendString());
            Assert.Equal(Frame("99"), new GetDebugLogRequestData().ToSendString());
        }
    }
}
