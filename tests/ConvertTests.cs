/*
 * Checks TypeConvert's number conversions and its length-prefixed readers, both on arrays and on a
 * live loopback TCP socket. It then checks the UDP master-action field layout and how the command
 * table is rewritten.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

// J19 byte conversion and J8 message encoding.
public class ConvertTests
{
    [Fact]
    public void TypeConvertRoundTripsBothByteOrders()
    {
        // asc true is big-endian, as the last assert shows, and floats are compared to two
        // decimals.
        foreach (bool asc in new[] { true, false })
        {
            Assert.Equal((short)-12345, TypeConvert.getShort(TypeConvert.getBytes((short)-12345, asc), asc));
            Assert.Equal(0x12345678, TypeConvert.getInt(TypeConvert.getBytes(0x12345678, asc), asc));
            Assert.Equal(-1234567890123L, TypeConvert.getLong(TypeConvert.getBytes(-1234567890123L, asc), asc));
            Assert.Equal(12.34f, TypeConvert.getFloat(TypeConvert.getBytes(12.34f, asc), asc), 2);
        }
        Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, TypeConvert.getBytes(0x12345678, true));
    }

    [Fact]
    public void ReceiveBytesStripsTheLengthPrefixOrRefusesABadOne()
    {
        // The two-byte little-endian prefix counts itself, so 4 means two payload bytes and the
        // trailing 9 is left out. A prefix of 0 or 9 gives null here, being shorter than the
        // prefix itself or longer than the three bytes given.
        Assert.Equal(new byte[] { 7, 8 }, TypeConvert.ReceiveBytes(new byte[] { 4, 0, 7, 8, 9 }));
        Assert.Null(TypeConvert.ReceiveBytes(new byte[] { 0, 0, 1 }));
        Assert.Null(TypeConvert.ReceiveBytes(new byte[] { 9, 0, 1 }));
    }

    [Fact]
    public void ReceiveFromASocketReadsLengthPrefixedFields()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (var client = new TcpClient())
        {
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            using (var server = listener.AcceptSocket())
            {
                var payload = new byte[] { 6, 0, 1, 2, 3, 4 };
                client.GetStream().Write(payload, 0, payload.Length);
                // 300 is written big-endian, and ReceiveInt reads it back from the stream.
                var big = TypeConvert.getBytes(300, true);
                client.GetStream().Write(big, 0, 4);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, TypeConvert.ReceiveBytes(server));
                Assert.Equal(300, TypeConvert.ReceiveInt(server));

                // The 0,5 prefix covers all five characters, and the last three arrive 300 ms
                // later, so ReceiveString must keep reading rather than return "vr".
                client.GetStream().Write(new byte[] { 0, 5, (byte)'v', (byte)'r' }, 0, 4);
                var rest = System.Threading.Tasks.Task.Delay(300).ContinueWith(_ => client.GetStream().Write(new byte[] { (byte)'-', (byte)'o', (byte)'k' }, 0, 3));
                Assert.Equal("vr-ok", TypeConvert.ReceiveString(server));
                rest.Wait();
                client.GetStream().Write(new byte[] { 1, 0 }, 0, 2);
                Assert.Null(TypeConvert.ReceiveBytes(server));
                // The prefix promises 9 bytes but the stream ends after 4, so the reader must
                // return null within five seconds rather than block.
                client.GetStream().Write(new byte[] { 9, 0, 1, 2 }, 0, 4);
                client.Client.Shutdown(SocketShutdown.Send);
                var cut = System.Threading.Tasks.Task.Run(() => TypeConvert.ReceiveBytes(server));
                Assert.True(cut.Wait(5000));
                Assert.Null(cut.Result);
            }
        }
        listener.Stop();
    }

    [Fact]
    public void MasterActionIsReadBackFieldByField()
    {
        // send delivers to port 11001, and the fields come back in order: ushort, int, int,
        // string.
        using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 11001)))
        using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            new CsMasterAction(200, -3, "设备#960*540#1").send(sender, "127.0.0.1");
            var from = new IPEndPoint(IPAddress.Any, 0);
            var read = new ReadMsgConvert(TypeConvert.ReceiveBytes(receiver.Receive(ref from)));
            Assert.Equal(1009, read.ReceiveUShort());
            Assert.Equal(200, read.ReceiveInt());
            Assert.Equal(-3, read.ReceiveInt());
            Assert.Equal("设备#960*540#1", read.ReceiveString());
        }
    }

    [Fact]
    public void CommandTableRewritesOneEntryAndFillsEmptyParams()
    {
        var table = SocketMessage.command;
        // Rewriting entry 50 to "50-3-x" also fills each empty flag with 0 ("0--" becomes "0-0-")
        // and adds a closing '|'. The shared table is restored afterwards.
        SocketMessage.command = "0--|11--|50-0-|56-0-";
        SocketMessage.loopsendMasterAction(50, 3, "x", tihuan: false);
        Assert.Equal("0-0-|11-0-|50-3-x|56-0-|", SocketMessage.command);
        SocketMessage.command = table;
    }
}
