/*
 * Receives a picture stream over UDP multicast on a background thread and shows it in a RawImage.
 * Each datagram carries a 16384-byte chunk followed by a 17-byte trailer. readbuf copies the
 * chunks into 15 frame slots and advances writePos when a slot is complete. showPic, driven from
 * OnGUI on the main thread, loads the finished slots into the texture. ReceiveMessage must be
 * called to start or restart receiving, and SocketUDP.socketUDP.serverip must already hold a local
 * address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class usUDPServ : MonoBehaviour {
    public static usUDPServ instance;
    public RawImage clientRawImage;
    private Texture2D m_receiveTex;
    public int writePos = 0;
    public int readPos = 0;
    /// <summary>
    /// A ring of 15 frame buffers. picboanum[i][0] counts the bytes received for slot i, and
    /// picboanum[i][1] holds the expected total rounded up to whole chunks.
    /// </summary>
    byte[][] picRawQue = new byte[15][];
    int[][] picboanum = new int[15][];
    int bufnum = 16384;
    Queue<byte[]> qu = new Queue<byte[]>();
    bool isCon = false;
    [HideInInspector]
    public bool iscast = false;
    private int num;
    public GameObject screen;
    private bool isend = false;
    void Awake() {
        instance = this;
    }
    // Use this for initialization
    void Start() {
        Application.targetFrameRate = 60;
        Time.fixedDeltaTime = 0.033f;
        m_receiveTex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        clientRawImage.texture = m_receiveTex;
        for (int i = 0; i < 15; i++) {
            // Each slot holds 2,000,000 bytes, so the largest accepted chunk index is 121: (121 +
            // 1) * 16384 = 1,998,848 fits, while index 122 would not.
            picRawQue[i] = new byte[2000000];
            picboanum[i] = new int[2];
        }
    }

    void OnDisable() {
        isend = true;
    }
    void OnEnable() {
        isend = false;
    }

    void OnGUI() {
        screen.SetActive(isCon && iscast);
        deta += Time.deltaTime;
        if (deta > 0.033f) {
            deta = 0;
            showPic();
        }
    }
    public void ReceiveMessage() {
        if (isend)
            return;
        Debug.Log("等待接收");

        if (ReceiveClient != null) {
            ReceiveClient.Close();
            ReceiveClient = null;
            Debug.Log("clear");
        }
        if (thread != null) {
            thread.Abort();
            thread = null;
        }
        thread = new Thread(() => {
            try {
                ReceiveClient = new UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(SocketUDP.socketUDP.serverip), 11014));
                // Because of the 5-second timeout, a silent stream makes Receive throw. That
                // resets the ring, and the loop continues until isend is set.
                ReceiveClient.Client.ReceiveTimeout = 5000;
                ReceiveClient.JoinMulticastGroup(System.Net.IPAddress.Parse("238.168.100.3"), System.Net.IPAddress.Parse(SocketUDP.socketUDP.serverip));
                System.Net.IPEndPoint endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                ReceiveClient.MulticastLoopback = false;
                Debug.Log("start sevpic");
                rw = 0;
                rp = 0;
                while (!isend) {
                    try {
                        readbuf(ReceiveClient.Receive(ref endPoint));
                    }
                    catch (Exception) {
                        resetNet();
                        if (isend) {
                            break;
                        }
                    }
                }
            }
            catch (System.Net.Sockets.SocketException e) {
                Debug.LogError(e);
                Thread.Sleep(2000);
                if (ReceiveClient != null) {
                    ReceiveClient.Close();
                    ReceiveClient = null;
                    Debug.Log("clear");
                }
            }

            if (ReceiveClient != null) {
                Debug.LogError("关闭投屏");
                ReceiveClient.Close();
                ReceiveClient = null;
            }
        });
        thread.Start();
    }
    private void readbuf(System.Object param) {
        byte[] buf = param as byte[];
        if (buf == null || buf.Length < bufnum + 17) {
            return;
        }
        // The trailer after the chunk holds the slot index at bufnum, the total frame size at
        // bufnum + 4 and the chunk index at bufnum + 8.
        int qian = System.BitConverter.ToInt32(buf, bufnum + 17 - 9);
        int writePos = System.BitConverter.ToInt32(buf, bufnum + 17 - 17);
        int allnum = System.BitConverter.ToInt32(buf, bufnum + 17 - 13);
        if (writePos < 0 || writePos >= picRawQue.Length || picRawQue[writePos] == null) {
            return;
        }
        if (qian < 0 || (long)bufnum * qian + bufnum > picRawQue[writePos].Length) {
            return;
        }
        if (allnum < 0 || allnum > picRawQue[writePos].Length) {
            return;
        }

        // rp counts laps of incoming slot numbers and rw counts laps of the completed writePos.
        // Each goes up when its value wraps to 0, and together they give an absolute position of
        // lap * 15 + slot.
        if (tp != writePos && writePos == 0) {
            rp++;
        }
        tp = writePos;

        if (tw != this.writePos && this.writePos == 0) {
            rw++;
        }
        tw = this.writePos;
        if (rw > 10000) {
            rp = 0;
            rw = 0;
        }
        // Drops chunks that are behind the last completed frame. For example, rp 2 with slot 3
        // gives 33, rw 2 with writePos 5 gives 35, and since 33 < 35 the chunk is ignored.
        if (rp * 15 + writePos < rw * 15 + this.writePos) {
            return;
        }
        num = bufnum * qian;
        Buffer.BlockCopy(buf, 0, picRawQue[writePos], num, bufnum);
        picboanum[writePos][0] += bufnum;
        // A 40000-byte frame expects ceil(40000 / 16384) = 3 chunks, or 49152 bytes, so the slot
        // counts as complete once three chunks have been added.
        picboanum[writePos][1] = (int)Math.Ceiling(allnum / (double)bufnum) * bufnum;
        isCon = true;
        if (picboanum[writePos][1] != 0 && picboanum[writePos][0] == picboanum[writePos][1]) {
            this.writePos = writePos;
        }
        // If incoming data runs more than 14 slots ahead of writePos, writePos jumps forward even
        // though that frame is incomplete.
        if (rp * 15 + writePos - (rw * 15 + this.writePos) > 14) {
            this.writePos = writePos;
        }
    }

    #region 显示图片
    float deta = 0;
    int rp = 0;
    int rw = 0;
    int tp = 0;
    int tw = 0;
    public void showPic() {
        // readPos chases writePos but stops at it, so the slot at writePos is shown only after
        // writePos moves on.
        if (readPos != writePos) {
            if (picboanum[readPos][1] != 0 && picboanum[readPos][0] == picboanum[readPos][1]) {
                if (picRawQue[readPos][0] == 0xff && picRawQue[readPos][1] == 0xd8) {
                    m_receiveTex.LoadImage(picRawQue[readPos]);
                }
            }
            else {
                Debug.LogError(readPos + ":" + picboanum[readPos][0] + "丢帧" + picboanum[readPos][1]);
            }
            // Zeroing the first two bytes and both counters lets the slot be refilled. An
            // incomplete slot is still cleared and skipped.
            picRawQue[readPos][0] = 0;
            picRawQue[readPos][1] = 0;
            picboanum[readPos][0] = 0;
            picboanum[readPos][1] = 0;
            readPos = (readPos + 1) % 15;
        }

    }
    #endregion

    private void resetNet() {
        isCon = false;
        writePos = 0;
        readPos = 0;
    }

    void OnApplicationQuit() {
        isCon = false;
        isend = true;
    }
    private System.Threading.Thread thread;
    private System.Net.Sockets.UdpClient ReceiveClient;
    System.DateTime startTime;
}
