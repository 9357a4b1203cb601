/*
 * Helpers that act on the console's headset screen the way headsets do. Tile finds a tile by id,
 * and Report sends a status datagram to the console's port 11000 on loopback. AllOffline marks
 * every slot offline and runs a frame. StandInHeadset runs the separate headset program inside the
 * network namespace named by VRC_HEADSETS_NS and counts lines of its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>Test helper: headsets on the classroom network, by the test's own datagrams or the stand-in.</summary>
public static class Headsets
{
    /// <summary>
    /// Goes four levels up from the test binaries, so repo/tests/bin/Debug/net10.0/ resolves to
    /// repo. Paths under stubs are built from it.
    /// </summary>
    public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

    /// <summary>
    /// First throws if no tile carries that id, so the current headset count must include it.
    /// </summary>
    public static Equipment Tile(int id) =>
        World.Object("mainUI/devlist/content").GetComponentsInChildren<Equipment>().First(e => e.id == id);

    /// <summary>A status report (message 1008, action 100) to the console's port 11000.</summary>
    public static void Report(object id, string serial, string power, int wear = 0, string open = "open", string user = "")
    {
        // id is an object, so tests can send a number or an empty string. The ip field carries the
        // console's own address.
        var json = "{\"open\":\"" + open + "\",\"sn\":\"" + serial + "\",\"productname\":\"com.lab.light\",\"username\":\"" + user
            + "\",\"power\":\"" + power + "\",\"part\":\"物理\",\"id\":\"" + id + "\",\"time\":\"10:00\",\"model\":\"Neo\",\"state\":\"1\",\"ip\":\""
            + SocketUDP.socketUDP.serverip + "\"}";
        var body = new List<byte>();
        body.AddRange(BitConverter.GetBytes((ushort)1008));
        body.AddRange(BitConverter.GetBytes(100));
        body.AddRange(BitConverter.GetBytes(wear));
        body.AddRange(Encoding.Unicode.GetBytes(json + "\0"));
        // The frame is a ushort total length, then ushort 1008, int 100, int wear and the UTF-16
        // JSON with a closing NUL, all in BitConverter's host byte order. The length counts
        // itself: a 10-character JSON gives 22 text bytes, a body of 2+4+4+22=32 and a prefix of
        // 34.
        body.InsertRange(0, BitConverter.GetBytes((ushort)(body.Count + 2)));
        using (var u = new UdpClient()) u.Send(body.ToArray(), body.Count, "127.0.0.1", 11000);
    }

    /// <summary>Marks every slot offline, as after a time-out.</summary>
    public static void AllOffline()
    {
        // Only the flag is cleared here, and the frame gives the tiles a chance to follow it.
        foreach (var o in OnLineState.olsi) o.onLineState = false;
        World.Frames(1);
    }
}

/// <summary>The stand-in headsets (stubs/headset), started in the headsets namespace; their output is kept.</summary>
public sealed class StandInHeadset : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();

    public StandInHeadset(string headsets)
    {
        var dll = Path.Combine(Headsets.Repo, "stubs/headset/bin/Debug/net10.0/headset.dll");
        process = Process.Start(new ProcessStartInfo("ip", "netns exec " + Environment.GetEnvironmentVariable("VRC_HEADSETS_NS") + " dotnet " + dll + " " + headsets)
        { UseShellExecute = false, RedirectStandardOutput = true });
        // Output lines arrive on another thread, so the list is locked both here and in Count. A
        // null Data marks the end of the stream.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
    }

    public int Count(string text)
    {
        lock (lines) return lines.Count(l => l.Contains(text));
    }

    public void Dispose()
    {
        // Kill throws if the process has already exited, and that is ignored.
        try { process.Kill(); } catch (Exception) { }
    }
}
