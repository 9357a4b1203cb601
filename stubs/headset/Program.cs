// Stand-in for the classroom's VR headsets. One process stands for several: ids and serials come from the
// arguments ("3" for headsets 1-3, or "id:serial" pairs). It listens on port 11001 for message 1009
// (multicast group 238.168.100.2 and unicast), learns the console's address from action 0, prints every
// action, and each second sends each headset's status to the console's port 11000 as message 1008. It casts
// frame.jpg to port 11014 while the command table holds "200-0-<serial>#...", and stops on "200-1-...".
// Action 300 with param 1 naming its serial (or naming none) shuts a headset down: one "close" report.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

var headsets = args.Length == 1 && int.TryParse(args[0], out int count)
    ? Enumerable.Range(1, count).Select(i => new Headset { Id = i.ToString(), Serial = "PA" + i.ToString("D4") }).ToList()
    : args.Select(a => a.Split(':')).Select(p => new Headset { Id = p[0], Serial = p[1] }).ToList();
var frame = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "frame.jpg"));
string ownIp = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
    .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? "";
IPAddress console = null;
var udp = new UdpClient();
udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
udp.Client.Bind(new IPEndPoint(IPAddress.Any, 11001));
udp.JoinMulticastGroup(IPAddress.Parse("238.168.100.2"));
var sender = new UdpClient();

void Send(byte[] datagram, int port)
{
    if (console != null) lock (sender) sender.Send(datagram, datagram.Length, new IPEndPoint(console, port));
}

byte[] Status(Headset h, string open)
{
    var json = JsonSerializer.Serialize(new Dictionary<string, string>
    {
        ["open"] = open, ["sn"] = h.Serial, ["productname"] = "com.picovrtob.vrlauncher", ["username"] = "", ["power"] = h.Power.ToString(),
        ["part"] = "0", ["id"] = h.Id, ["time"] = DateTime.Now.ToString("HH:mm:ss"), ["model"] = "VR-Headset", ["state"] = "1", ["ip"] = ownIp
    });
    var body = new List<byte>();
    body.AddRange(BitConverter.GetBytes((ushort)1008));
    body.AddRange(BitConverter.GetBytes(100));
    body.AddRange(BitConverter.GetBytes(h.Wear));
    body.AddRange(Encoding.Unicode.GetBytes(json + "\0"));
    body.InsertRange(0, BitConverter.GetBytes((ushort)(body.Count + 2)));
    return body.ToArray();
}

// A frame goes out in 16384-byte chunks, each followed by its frame slot, the frame's length and its index.
void Cast(Headset h)
{
    for (int slot = 0; h.Casting; slot = (slot + 1) % 15)
    {
        for (int i = 0; i * 16384 < frame.Length; i++)
        {
            var chunk = new byte[16384 + 17];
            Buffer.BlockCopy(frame, i * 16384, chunk, 0, Math.Min(16384, frame.Length - i * 16384));
            BitConverter.GetBytes(slot).CopyTo(chunk, 16384);
            BitConverter.GetBytes(frame.Length).CopyTo(chunk, 16388);
            BitConverter.GetBytes(i).CopyTo(chunk, 16392);
            Send(chunk, 11014);
        }
        Thread.Sleep(100);
    }
}

new Thread(() =>
{
    while (true)
    {
        lock (headsets) foreach (var h in headsets) { Send(Status(h, "open"), 11000); h.Power = Math.Max(5, h.Power - 1); }
        Thread.Sleep(1000);
    }
}) { IsBackground = true }.Start();

Console.WriteLine("headsets " + string.Join(", ", headsets.Select(h => h.Id + ":" + h.Serial)) + " at " + ownIp);
while (headsets.Count > 0)
{
    var from = new IPEndPoint(IPAddress.Any, 0);
    var data = udp.Receive(ref from);
    if (data.Length < 12 || BitConverter.ToUInt16(data, 2) != 1009) continue;
    int action = BitConverter.ToInt32(data, 4), param = BitConverter.ToInt32(data, 8);
    string text = Encoding.Unicode.GetString(data, 12, data.Length - 12).Split('\0')[0];
    Console.WriteLine($"action {action} param {param} {(action == 1000 ? "table " : "")}{text}");
    if (action == 0 && IPAddress.TryParse(text, out var address)) console = address;
    lock (headsets)
        foreach (var h in headsets.ToList())
        {
            if (action == 1000)
            {
                var cast = text.Split('|').FirstOrDefault(e => e.StartsWith("200-"))?.Split('-');
                bool on = cast != null && cast.Length > 2 && cast[1] == "0" && cast[2].Split('#')[0] == h.Serial;
                if (on && !h.Casting) { h.Casting = true; new Thread(() => Cast(h)) { IsBackground = true }.Start(); }
                if (!on) h.Casting = false;
            }
            if (action == 300 && param == 1 && (text == "" || text.Split(',').Contains(h.Serial)))
            {
                h.Casting = false;
                Send(Status(h, "close"), 11000);
                headsets.Remove(h);
                Console.WriteLine("headset " + h.Id + " shut down");
            }
        }
}

class Headset
{
    public string Id, Serial;
    public int Power = 80, Wear = 0;
    public volatile bool Casting;
}
