/*
 * Checks the command builders and reply parsing of RlyMsgCmd on plain ASCII. Each builder is
 * expected to return the exact command bytes the board reads. ParsePacket is expected to turn a
 * reply into a packet with its type, result, fields and the tag passed in, which is always 7 here.
 * It also updates the static rec_relay_status array.
 */
using System;
using System.Text;
using Xunit;
using Rly = RlyCtrlFunc.RlyCtrlFunc;

namespace Tests
{
    public class RlyMsgCmdTests
    {
        private static string Text(byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }

        private static Rly.RlyMsgPacket Parse(string reply)
        {
            return Rly.RlyMsgCmd.ParsePacket(Encoding.ASCII.GetBytes(reply), 7);
        }

        [Fact]
        public void Builders_GiveTheBoardCommands()
        {
            Assert.Equal("RELAY-SET-255,5,1", Text(Rly.RlyMsgCmd.ControlAnyChannel(5, true)));
            Assert.Equal("RELAY-SET-255,32,0", Text(Rly.RlyMsgCmd.ControlAnyChannel(32, false)));
            Assert.Equal("RELAY-READ-255,3", Text(Rly.RlyMsgCmd.CheckAnyChannelState(3)));
            Assert.Equal("RELAY-GET_INPUT-255", Text(Rly.RlyMsgCmd.CheckRlyInputsState()));
            // A 32-bit mask is sent as four bytes, most significant first: 0x80010203 becomes
            // 128,1,2,3. The 16-bit builder sends two bytes and the 8-bit builder sends one.
            Assert.Equal("RELAY-SET_ALL-255,128,1,2,3", Text(Rly.RlyMsgCmd.H32ControlMulitiChannel(0x80010203)));
            Assert.Equal("RELAY-SET_ALL-255,1,2", Text(Rly.RlyMsgCmd.H16ControlMulitiChannel(0x0102)));
            Assert.Equal("RELAY-SET_ALL-255,9", Text(Rly.RlyMsgCmd.H8ControlMulitiChannel(9)));
            Assert.Equal("RELAY-STATE-255", Text(Rly.RlyMsgCmd.GetAllRlyState()));
            Assert.Equal("RELAY-AON-255,1,1", Text(Rly.RlyMsgCmd.SetAllRlyOn()));
            Assert.Equal("RELAY-AOF-255,1,1", Text(Rly.RlyMsgCmd.SetAllRlyOff()));
            Assert.Equal("RELAY-KEY-255,4,1", Text(Rly.RlyMsgCmd.ToggleAnyRly(4)));
        }

        [Fact]
        public void ParsePacket_StateReplySetsTheMaskAndRelayStatus()
        {
            // rec_relay_status is static and shared by every call, so it is cleared to stop
            // earlier tests from leaking into this one.
            Array.Clear(Rly.rec_relay_status, 0, 32);

            Rly.RlyMsgPacket packet = Parse("RELAY-STATE-255,128,0,1,5,OK");

            Assert.Equal(Rly.RlyMsgType.GET_ALL_RLY_STATE, packet.type);
            // The bytes 128,0,1,5 join into 0x80000105. Bit i stands for relay i + 1, so relays 1,
            // 3, 9 and 32 are on.
            Assert.Equal(0x80000105u, packet.rly_state);
            Assert.True(packet.result);
            Assert.Equal(7, packet.tag);
            for (int i = 0; i < 32; i++)
                Assert.Equal(i == 0 || i == 2 || i == 8 || i == 31, Rly.rec_relay_status[i]);
        }

        [Fact]
        public void ParsePacket_OtherRepliesAndBadData()
        {
            // A SET reply holding only the channel and OK gives no packet.
            Assert.Null(Parse("RELAY-SET-255,5,OK"));

            // A status of ERR in place of OK makes result false.
            Rly.RlyMsgPacket set = Parse("RELAY-SET-255,5,1,ERR");
            Assert.Equal(Rly.RlyMsgType.CONTROL_ANY_CHANNEL, set.type);
            Assert.False(set.result);

            Rly.RlyMsgPacket read = Parse("RELAY-READ-255,5,1,OK");
            Assert.Equal(Rly.RlyMsgType.CHECK_ANY_CHANNEL_STATE, read.type);
            // read_state holds the fields between the command and the status.
            Assert.Equal("5,1", read.read_state);

            Assert.Equal(Rly.RlyMsgType.SET_ALL_RLY_ON, Parse("RELAY-AON-255,1,1,OK").type);
            Assert.Equal(Rly.RlyMsgType.SET_ALL_RLY_OFF, Parse("RELAY-AOF-255,1,1,OK").type);

            // A STATE reply with a field that is no byte, or too few comma fields, keeps type 0.
            Assert.Equal((Rly.RlyMsgType)0, Parse("RELAY-STATE-255,0,0,300,0,OK").type);
            // A STATE reply with only two comma fields gives no type and no rcv_str.
            Rly.RlyMsgPacket short_fields = Parse("RELAY-STATE-255-00000,OK");
            Assert.Equal((Rly.RlyMsgType)0, short_fields.type);
            Assert.Null(short_fields.rcv_str);
        }
    }
}
