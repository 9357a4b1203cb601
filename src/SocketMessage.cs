/*
 * Runs the UDP link with the headsets. UnitySocket.BroadcastIP starts a thread that, whenever
 * SocketUDP.socketUDP.serverip changes, rebinds a receiver on port 11000 and a sender on that
 * address, then, about every four seconds, multicasts action 0 with the IP and sends the
 * SocketMessage.command table as action 1000 to each address in remoteIpList. SocketThread reads
 * the receiver and turns message 1008 into a queued 1009 entry with ReadMsgConvert. CsMessageBase
 * builds outgoing messages as length prefix, message number and fields, sent to port 11001.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Debug = UnityEngine.Debug;


public class ReadMsgConvert
{

    /// <summary>
    /// Read position in bytes; every Receive* call except ReceiveString advances it by the size it
    /// read.
    /// </summary>
    private ushort index = 0;
    private byte[] byteArr = null;

    public ReadMsgConvert(byte[] byteArr)
    {
        this.byteArr = byteArr;
    }

    /// <summary>
    /// The short is stored as a ushort, so -1 becomes 65535 and later reads on any array shorter
    /// than that return 0.
    /// </summary>
    public void setIndex(short i)
    {
        index = (ushort)i;
    }

    /// <summary>
    /// Every reader returns 0, or null for strings, once index has passed the last byte, instead of
    /// reading.
    /// </summary>
    public byte ReceiveByte()
    {
        if (index > byteArr.Length - 1)
        {
            return 0;
        }
        byte temp = byteArr[index];
        index++;
        return temp;
    }

    public float ReceiveFloat()
    {
        if (index > byteArr.Length - 1)
        {
            return 0;
        }
        float temp = BitConverter.ToSingle(byteArr, index);
        index += 4;
        return temp;
    }

    public short ReceiveShort()
    {
        if (index > byteArr.Length - 1)
        {
            return 0;
        }
        short temp = BitConverter.ToInt16(byteArr, index);
        index += 2;
        return temp;
    }

    public ushort ReceiveUShort()
    {
        if (index > byteArr.Length - 1)
        {
            return 0;
        }

        ushort temp = BitConverter.ToUInt16(byteArr, index);
        index += 2;
        return temp;
    }

    public int ReceiveInt()
    {
        if (index > byteArr.Length - 1)
        {
            return 0;
        }

        int temp = BitConverter.ToInt32(byteArr, index);
        index += 4;
        return temp;
    }

    public uint ReceiveUInt()
    {
        if (index > byteArr.Length - 1)
        {
            return 0;
        }
        uint temp = BitConverter.ToUInt32(byteArr, index);
        index += 4;
        return temp;
    }

    public long ReceiveLong()
    {
        if (index > byteArr.Length - 1)
        {
            return 0;
        }
        long temp = BitConverter.ToInt64(byteArr, index);
        index += 8;
        return temp;
    }

    public ulong ReceiveULong()
    {
        if (index > byteArr.Length - 1)
        {
            return 0;
        }
        ulong temp = BitConverter.ToUInt64(byteArr, index);
        index += 8;
        return temp;
    }

    /// <summary>
    /// Reads UTF-16 code units from index up to a zero pair and does not move index. Example: bytes
    /// 41 00 42 00 00 00 give length 2 and the string "AB".
    /// </summary>
    public string ReceiveString()
    {
        if (index > byteArr.Length - 1)
        {
            return null;
        }

        int length = 0;
        for (int i = index; i < byteArr.Length; i += 2)
        {
            if (byteArr[i] == 0x00 && byteArr[i + 1] == 0x00)
            {
                break;
            }
            length++;
        }
        return Encoding.Unicode.GetString(byteArr, index, length * 2);
    }
}

public class SocketMessage
{
    private static UnitySocket unitySocket = null;
    /// <summary>
    /// Entries "id-param-string" joined by '|', sent whole as action 1000; empty params become "0"
    /// on the first loopsendMasterAction call.
    /// </summary>
    public static string command = "0--|11--|20--|31--|45--|200--|400-0-|50-0-|51-0-|56-0-";

    /// <summary>
    /// Creates the UnitySocket once, but each call starts another broadcast thread on it.
    /// </summary>
    public static void linkSocket()
    {
        if (unitySocket == null)
        {
            unitySocket = new UnitySocket();
        }
        unitySocket.BroadcastIP();


    }

    public static void sendMasterAction(int actionId, int actionParam, string actionString)
    {
        // Does nothing until linkSocket has run.
        if (unitySocket != null)
        {
            unitySocket.doMasterAction(actionId, actionParam, actionString);

        }
    }

    /// <summary>
    /// Rewrites the entry whose id matches actionId and normalises empty params to "0". When tihuan
    /// is set it pushes the whole table as action 1000. Example: action 50 with param 3 and string
    /// "x" turns "50-0-" into "50-3-x".
    /// </summary>
    public static void loopsendMasterAction(int actionId, int actionParam, string actionString, bool tihuan = true)
    {
        string s = "";
        string[] commandsplit = command.Split('|');
        foreach (string cl in commandsplit)
        {
            if (!string.IsNullOrEmpty(cl))
            {


                // Example: "0--" splits into "0", "", "", so with no match it is written back as
                // "0-0-|".
                string[] split = cl.Split('-');

                s += split[0];
                if (split[0] == actionId.ToString())
                {

                    split[1] = actionParam.ToString();
                    split[2] = actionString;
                }

                if (string.IsNullOrEmpty(split[1]))
                {
                    split[1] = "0";
                }

                s += "-" + split[1] + "-" + split[2] + "|";

            }
        }
        command = s;
        if (unitySocket != null & tihuan)
        {
            unitySocket.doMasterAction(1000, 0, command);

        }
    }
}

/// <summary>
/// Receive loop for headset status datagrams. It runs until usController.exited is set, then
/// closes the socket it was handed, or until that socket is closed.
/// </summary>
public class SocketThread
{
    public UdpClient mSocket;
    private IPEndPoint ReceivePort;

    public SocketThread()
    {
    }

    /// <summary>
    /// Polls Available with 1 ms sleeps, so the exit flag is checked even while no datagrams
    /// arrive.
    /// </summary>
    public void run(object so)
    {
        mSocket = so as UdpClient; //收到socket
        while (true)
        {

            if (usController.exited)
            {
                Debug.Log("断网");
                break;
            }
            try
            {
                if (mSocket.Available <= 0)
                {
                    Thread.Sleep(1);
                    continue;
                }

                // A fresh any-address endpoint on each pass lets Receive take a datagram from any
                // sender.
                ReceivePort = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = TypeConvert.ReceiveBytes(mSocket.Receive(ref ReceivePort));
                if (data == null)
                {
                    continue;
                }
                ReadMsgConvert msgConvert = new ReadMsgConvert(data);
                // The first ushort is the message number; for 1008 two ints follow, so the string
                // starts at byte 10, and the entry is queued as 1009.
                ushort msgNum = msgConvert.ReceiveUShort();
                if (msgNum == 1008)
                {
                    ReceptionQueue.AddQueue(new QueueInfo() { msgNum = 1009, actionId = msgConvert.ReceiveInt(), actionParam = msgConvert.ReceiveInt(), actionString = msgConvert.ReceiveString() });
                }
            }
            catch (Exception e)
            {
                // UnitySocket.Receive closed this socket to bind a new one: the loop ends here.
                if (mSocket.Client == null || e is ObjectDisposedException)
                {
                    break;
                }
                Debug.LogError(e);
            }

        }
        // Reached on both exit paths; if the socket was already closed, the error is only logged.
        try
        {
            mSocket.Close();
            mSocket.Dispose();
        }
        catch (Exception e)
        {
            Debug.Log(e);
            return;
        }
    }
}

public class UnitySocket
{
    /// <summary>
    /// Bound to port 11000 and replaced by Receive whenever the console IP changes.
    /// </summary>
    public UdpClient ReceiveClient;

    /// <summary>
    /// 本机ip
    /// </summary>
    private string localIP;

    /// <summary>
    /// 发送的socket
    /// </summary>
    private UdpClient Sendclient;
    public int runtime = 0;//播放累计时长,断联时启动计时本地视频3分钟
    /// <summary>
    /// Addresses that get the command table each cycle; empty entries are skipped.
    /// </summary>
    public static List<string> remoteIpList = new List<string>();
    /// <summary>
    /// Runs the current SocketThread; each Receive starts a new one.
    /// </summary>
    private Thread t;//收取设备报文
    

    /// <summary>
    /// Tears down any previous receiver before rebinding port 11000. Binding while the old client
    /// is still open would fail with the port in use. Its thread ends once the client is closed.
    /// </summary>
    public void Receive()
    {
        if (ReceiveClient != null)
        {
            ReceiveClient.Close();
        }
       
        try
        {

            IPEndPoint LocalIpEndPoint = new IPEndPoint(IPAddress.Any, 11000);
            ReceiveClient = new UdpClient(LocalIpEndPoint);
            ReceiveClient.MulticastLoopback = false;
            SocketThread st = new SocketThread();

            t = new Thread(st.run);
            t.Start(ReceiveClient);
        }
        catch (Exception e)
        {
            // On a bind failure the receiver is left null, so no receive thread runs until the
            // next IP change or restart of the broadcast loop.
            if (ReceiveClient != null)
            {
                ReceiveClient.Close();
                ReceiveClient = null;

            }

            Debug.LogError(e);
        }
    }

    /// <summary>
    /// 发送
    /// </summary>
    public void BroadcastIP()
    {
        try
        {
           
            // The outer loop restarts the whole cycle after any error; the inner loop runs one
            // cycle about every four seconds until usController.exited is set.
            Thread thread = new Thread(() =>
            {
                while (!usController.exited)
                {
                  
                    try
                     {
                        Debug.LogError("start broadcast" + SocketUDP.socketUDP.serverip);

                        //重置设备连接状态
                        SocketMessage.loopsendMasterAction(0, 0, SocketUDP.socketUDP.serverip, true);
                        // Entry 0 of the command table now holds the console IP with param 0;
                        // Sendclient is still null at this point on every pass, so the table goes
                        // out through doMasterActionToRemotes below.
                        while (!usController.exited)
                        {
                            // 中控IP有变化时重新广播IP地址
                            if (SocketUDP.socketUDP.serverip != localIP)
                            {
                                localIP = SocketUDP.socketUDP.serverip;
                              
                                Receive();

                                if (Sendclient != null)
                                {
                                    Sendclient.Close();
                                    Sendclient = null;


                                }

                                // Port 0 lets the system pick the sending port; binding to localIP
                                // makes datagrams leave from that address.
                                Sendclient = new UdpClient(new IPEndPoint(IPAddress.Parse(localIP), 0));
                                Sendclient.MulticastLoopback =false;
                                usUDPServ.instance.ReceiveMessage();

                          Debug.Log("设置ip接收为" + localIP);
                            }
                            // An error rethrown by doMasterAction lands in the catch below, which
                            // waits three seconds, closes the sender and forces a rebind.
                            doMasterAction(0, 0, localIP);  //广播地址  
                            Thread.Sleep(1000);
                    	    // Each remote adds about 10 ms, so a cycle takes about four seconds
                    	    // plus 10 ms per listed address.
                    	    doMasterActionToRemotes(1000, 0, SocketMessage.command);
                            Thread.Sleep(3000);
                        }

                    }
                    catch (Exception e)
                    {

                        Thread.Sleep(3000);
                        Debug.Log("网络异常，广播关闭" + e);

                    }
                    Debug.Log("广播关闭");
                    if (Sendclient != null)
                    {
                        Sendclient.Close();
                        Sendclient = null;


                    }
                    // The next pass binds the sockets again, even when the console IP is unchanged.
                    localIP = null;
                }
            });
            thread.Start();

        }
        catch (Exception e)
        {
            Debug.LogError(e);
            // If starting the thread fails, it retries by calling itself.
            BroadcastIP();
        }
    }

    /// <summary>
    /// IPv4, non-loopback addresses from the host's DNS entry.
    /// </summary>
    public static List<string> GetLocalIP()
    {
        List<string> ls = new List<string>();
        IPHostEntry ipHost = Dns.GetHostEntry(Dns.GetHostName());
        for (int i = 0; i < ipHost.AddressList.Length; i++)
        {
            if (!IPAddress.IsLoopback(ipHost.AddressList[i]) && ipHost.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
            {
                ls.Add(ipHost.AddressList[i].ToString());
            }
        }

        return ls;
    }


    /// <summary>
    /// IPv4 unicast addresses of Wi-Fi and Ethernet adapters that are up and have a gateway.
    /// </summary>
    public static List<string> GetIP()
    {
        List<string> ls = new List<string>();
        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (adapter.GetIPProperties().GatewayAddresses.Count > 0)
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        IPInterfaceProperties ip = adapter.GetIPProperties();
                        if (ip.GatewayAddresses.Count > 0)
                        {
                            foreach (UnicastIPAddressInformation ipa in ip.UnicastAddresses)
                            {
                                if (ipa.Address.AddressFamily == AddressFamily.InterNetwork)
                                {


                                    ls.Add(ipa.Address.ToString());

                                }
                            }
                        }
                    }

                }
            }
        }

        return ls;
    }

    public void doMasterAction(int actionId, int actionParam, string actionString)
    {
        if (Sendclient != null)
        {

            try
            {
                CsMasterAction messageBase = new CsMasterAction(actionId, actionParam, actionString);
                // Sent to the multicast group on port 11001, the port fixed in CsMessageBase.send.
                messageBase.send(Sendclient, "238.168.100.2");
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw e;

            }
        }
    }

    public void doMasterActionToRemotes(int actionId, int actionParam, string actionString)
    {
        if (Sendclient != null)
        {

            try
            {
                // A new CsMasterAction is built per address because send empties and drops its
                // parts list, so a message can go out only once.
                if (remoteIpList.Count > 0)
                {
                    for (int i = 0; i < remoteIpList.Count; i++)
                    {

                        CsMasterAction  messageBase = new CsMasterAction(actionId, actionParam, actionString);
                        if (!string.IsNullOrEmpty(remoteIpList[i]))
                        {
                            messageBase.send(Sendclient, remoteIpList[i]);
                        }
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw e;

            }
        }
    }
}

public class CsMasterAction : CsMessageBase
{
    /// <summary>
    /// Layout after the prefix: ushort 1009, int actionId, int actionParam, then actionString as
    /// UTF-16 ending in a zero code unit.
    /// </summary>
    public CsMasterAction(int actionId, int actionParam, string actionString) : base(1009)
    {
        setActionId(actionId);
        setActionParam(actionParam);
        setActionString(actionString);
    }

    private void setActionId(int actionId)
    {
        setInt(actionId);
    }

    private void setActionParam(int actionParam)
    {
        setInt(actionParam);
    }

    private void setActionString(string actionString)
    {
        setString(actionString);
    }
}

public class CsMessageBase
{
    /// <summary>
    /// Byte count of all parts added so far; setMsgLength adds 2 for the prefix itself.
    /// </summary>
    private int length = 0;
    private List<byte[]> list = null;


    public CsMessageBase(ushort msgNum)
    {
        list = new List<byte[]>();
        setUShort(msgNum);
    }

    /// <summary>
    /// Puts the total length, counting its own two bytes, in front. Example: CsMasterAction(0, 0,
    /// "") has 2 + 4 + 4 + 2 bytes of parts, so the prefix is 14 and 14 bytes go out.
    /// </summary>
    private void setMsgLength()
    {
        length += 2;
        byte[] temp = BitConverter.GetBytes((ushort)length);
        if (list != null)
        {
            list.Insert(0, temp);
        }
    }

    public void setByte(byte v)
    {
        byte[] temp = new byte[1] { v };
        length += 1;
        if (list != null)
        {
            list.Add(temp);
        }
    }
    public void setInt(int v)
    {
        byte[] temp = BitConverter.GetBytes(v);
        length += 4;
        if (list != null)
        {
            list.Add(temp);
        }
    }

    public void setFloat(float v)
    {
        byte[] temp = TypeConvert.getBytes(v, true);
        length += 4;
        if (list != null)
        {
            list.Add(temp);
        }
    }

   public void setShort(short v)
        {
            byte[] temp = TypeConvert.getBytes(v, true);
                length += 2;
                    if (list != null)
                        {
                                    list.Add(temp);
                        }
                        }

        public void setUShort(ushort v)
            {
                byte[] temp = BitConverter.GetBytes(v);
                    length += 2;
                        if (list != null)
                            {
                                        list.Add(temp);
                            }
                            }

            public void setLong(long v)
                {
                byte[] temp = TypeConvert.getBytes(v, true);
                    length += 8;
                        if (list != null)
                            {
                                        list.Add(temp);
                            }
                            }

            public void setString(string v)    //以\0 结尾
                {
                    // The terminator adds 2 bytes, so "ab" takes 6.
                    v += "\0";
                        byte[] temp = Encoding.Unicode.GetBytes(v);
                    int length = temp.Length;
                    this.length += length;
                        if (list != null)
                            {
                                        list.Add(temp);
                            }
                            }

        /// <summary>
        /// Uses the message once: it prefixes the length, copies the parts into one array, sends it
        /// and drops the parts list; errors from the socket send are ignored.
        /// </summary>
        public void send(Socket mSocket)
            {
                setMsgLength();
                    byte[] msgBytes = new byte[length];
                Stream MStream = new MemoryStream();
                        foreach (byte[] i in list)
                            {
                                    MStream.Write(i, 0, i.Length);
                            }
                        MStream.Position = 0;
                        MStream.Read(msgBytes, 0, length);

                        try
                            {
                                    mSocket.Send(msgBytes);
                            }
                        catch (Exception)
                            {
                            }
                        list.Clear();
                        list = null;
                        }

                        /// <summary>
                        /// Same steps as the Socket overload, but sends to ip on port 11001.
                        /// </summary>
                        public void send(UdpClient mSocket, string ip)
                            {
                                setMsgLength();
                                    byte[] msgBytes = new byte[length];
                                Stream MStream = new MemoryStream();
                                        foreach (byte[] i in list)
                                            {
                                                    MStream.Write(i, 0, i.Length);
                                            }
                                        MStream.Position = 0;
                                        MStream.Read(msgBytes, 0, length);
                                        try
                                            {
                                                   mSocket.Send(msgBytes, length, ip, 11001);
                                            }
                                        catch (Exception)
                                            {
                                            }
                                        list.Clear();
                                        list = null;
                                        }
                                        }
