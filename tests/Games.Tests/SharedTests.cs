/*
 * Checks DataPacket against frames built by GameClient.Frame with key 1234: the hashes verify only
 * under the same key, and SplitNaglePackets cuts joined frames at their length fields.
 */
using System;
using Shared;
using Xunit;

namespace Games.Tests
{
    public class SharedTests
    {
        private static readonly byte[] Ping = GameClient.Frame(1234, GameClient.Data(0x14, W => W.Write(0)));
        private static readonly byte[] List = GameClient.Frame(1234, GameClient.Data(0xF6, W => GameClient.String(W, "name")));

        [Fact]
        public void VerifyHeadersRefusesAnotherSessionKey()
        {
            Assert.True(new DataPacket(Ping).VerifyHeaders(1234));
            Assert.False(new DataPacket(Ping).VerifyHeaders(4321));
        }

        [Fact]
        public void SplitNaglePacketsCutsAReceiveBuffer()
        {
            byte[] Buffer = new byte[1500];
            Ping.CopyTo(Buffer, 0);
            List.CopyTo(Buffer, Ping.Length);
            // Ping's data is 12 bytes (a 25-byte frame) and List's is 16 (a 29-byte frame). The
            // split takes 13 + 12 = 25 bytes, finds the mark at offset 25, takes 29 more and stops
            // at 54.
            DataPacket[] Packets = DataPacket.SplitNaglePackets(Buffer, Ping.Length + List.Length);
            Assert.Equal(2, Packets.Length);
            Assert.Equal(Ping, Packets[0].Buffer);
            Assert.Equal(List, Packets[1].Buffer);

            // From 27 of List's 29 bytes the packet is clamped to 27 bytes; its length field still
            // says 16 but 27 - 13 = 14, so VerifyHeaders fails.
            DataPacket Cut = Assert.Single(DataPacket.SplitNaglePackets(List, List.Length - 2));
            Assert.Equal(List.Length - 2, Cut.Size);
            Assert.False(Cut.VerifyHeaders(1234));
        }
    }
}
