/*
 * Converts between numbers and byte arrays in either byte order, and reads values from a connected
 * Socket. With asc true the most significant byte comes first, at index 0; with asc false it comes
 * last. ReceiveShort, ReceiveInt, ReceiveLong, ReceiveFloat and the length in ReceiveString are
 * read with asc true. ReceiveUShort, and so ReceiveBytes, uses BitConverter and follows the
 * machine's byte order.
 */
using System;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class TypeConvert {
    #region 类型转bytes
    public static byte[] getBytes(float s, bool asc) {
        // Floats are sent as fixed point with two decimals. 1.237f becomes the int 123, and
        // getFloat turns 123 back into 1.23: digits past the hundredths are dropped, not rounded.
        return getBytes((int)(s * 100), asc);
    }
    public static float getFloat(byte[] buf, bool asc) {
        return getInt(buf, asc) / 100f;
    }
    public static byte[] getBytes(short s, bool asc) {
        byte[] buf = new byte[2];
        if (asc) {
            // Fills from the last index backwards, taking the low byte each time. For 258, asc
            // gives {0x01, 0x02} and !asc gives {0x02, 0x01}.
            for (int i = buf.Length - 1; i >= 0; i--) {
                buf[i] = (byte)(s & 0xff);
                s >>= 8;
            }
        } else {
            for (int i = 0; i < buf.Length; i++) {
                buf[i] = (byte)(s & 0xff);
                s >>= 8;
            }
        }
        return buf;
    }
    public static byte[] getBytes(int s, bool asc) {
        byte[] buf = new byte[4];
        if (asc) {
            for (int i = buf.Length - 1; i >= 0; i--) {
                buf[i] = (byte)(s & 0xff);
                s >>= 8;
            }
        } else {
            for (int i = 0; i < buf.Length; i++) {
                buf[i] = (byte)(s & 0xff);
                s >>= 8;
            }
        }
        return buf;
    }

    public static byte[] getBytes(long s, bool asc) {
        byte[] buf = new byte[8];
        if (asc) {
            for (int i = buf.Length - 1; i >= 0; i--) {
                buf[i] = (byte)(s & 0xff);
                s >>= 8;
            }
        } else {
            for (int i = 0; i < buf.Length; i++) {
                buf[i] = (byte)(s & 0xff);
                s >>= 8;
            }
        }
        return buf;
    }
    #endregion

    #region bytes转类型
    public static short getShort(byte[] buf, bool asc) {
        short r = 0;
        // Reading mirrors writing: each step shifts the result left by one byte and ORs in the
        // next byte, starting from the last index when !asc. The whole array is consumed, so a
        // longer array keeps only the last two bytes shifted in.
        if (!asc) {
            for (int i = buf.Length - 1; i >= 0; i--) {
                r <<= 8;
                r |= (short)(buf[i] & 0x00ff);
            }
        } else {
            for (int i = 0; i < buf.Length; i++) {
                r <<= 8;
                r |= (short)(buf[i] & 0x00ff);
            }
        }

        return r;
    }

    public static int getInt(byte[] buf, bool asc) {
        int r = 0;
        if (!asc) {
            for (int i = buf.Length - 1; i >= 0; i--) {
                r <<= 8;
                // With asc, {0x00, 0x00, 0x01, 0x02} gives 258; with !asc, the same bytes give
                // 0x02010000.
                r |= (buf[i] & 0x000000ff);
            }
        } else {
            for (int i = 0; i < buf.Length; i++) {
                r <<= 8;
                r |= (buf[i] & 0x000000ff);
            }
        }
        return r;
    }

    public static long getLong(byte[] buf, bool asc) {
        long r = 0;
        if (!asc) {
            for (int i = buf.Length - 1; i >= 0; i--) {
                r <<= 8;
                r |= (long)(buf[i] & 0x00000000000000ff);
            }
        } else {
            for (int i = 0; i < buf.Length; i++) {
                r <<= 8;
                r |= (long)(buf[i] & 0x00000000000000ff);
            }
        }
        return r;
    }
    #endregion

    #region 接受数据
    public static byte ReceiveByte(Socket mSocket) {
        byte[] buf;
        buf = new byte[1];
        mSocket.Receive(buf, 1, SocketFlags.None);
        return (buf[0]);
    }

    public static float ReceiveFloat(Socket mSocket) {
        byte[] buf;
        buf = new byte[4];
        mSocket.Receive(buf, 4, SocketFlags.None);

        return (getFloat(buf, true));
    }

    public static short ReceiveShort(Socket mSocket) {
        byte[] buf;
        buf = new byte[2];
        mSocket.Receive(buf, 2, SocketFlags.None);
        return (getShort(buf, true));
    }

    public static int ReceiveInt(Socket mSocket) {
        byte[] buf;
        buf = new byte[4];
        mSocket.Receive(buf, 4, SocketFlags.None);
        return (getInt(buf, true));
    }

    public static long ReceiveLong(Socket mSocket) {
        byte[] buf;
        buf = new byte[8];
        mSocket.Receive(buf, 8, SocketFlags.None);
        return (getLong(buf, true));
    }
    public static string ReceiveString(Socket mSocket) {
        int len = ReceiveShort(mSocket);
        byte[] data = new byte[len];
        var readBytes = 1;
        var totalBytes = 0;
        // Loops because one Receive can return fewer bytes than requested. A return of 0 ends the
        // loop early, and null is then returned instead of a partial string.
        while (readBytes > 0 && totalBytes < len) {
            readBytes = mSocket.Receive(data, totalBytes, len - totalBytes, SocketFlags.None);
            totalBytes += readBytes;
        }
        return totalBytes < len ? null : Encoding.UTF8.GetString(data);
    }
    public static ushort ReceiveUShort(Socket mSocket) {
        try {
            var lengthBytes = new byte[2];
            mSocket.Receive(lengthBytes, 2, SocketFlags.None);
            // BitConverter reads the two bytes in the machine's byte order, not in the asc=true
            // order that ReceiveShort uses.
            return BitConverter.ToUInt16(lengthBytes, 0);
        }
        catch (Exception e) {
            throw e;//抛出异常
        }
    }

    public static byte[] ReceiveBytes(Socket mSocket) {
        // Read the length of the Package that was sent
        try {
            var length = ReceiveUShort(mSocket);
            // The prefix counts its own two bytes: a prefix of 10 is followed by 8 payload bytes.
            // A prefix below 2 returns null without reading further.
            if (length < 2) {
                return null;
            }
            var buffer = new byte[length - 2];
            var readBytes = 0;
            var totalBytes = 0;
            do {
                readBytes = mSocket.Receive(buffer, totalBytes, length - 2 - totalBytes, SocketFlags.None);
                totalBytes += readBytes;
            }
            while (readBytes > 0 && totalBytes < length - 2);
            return totalBytes < length - 2 ? null : buffer;
        }
        catch (Exception e) {
            throw e;
        }
    }
    public static byte[] ReceiveBytes(byte[] rec) {
        try {
            // Applies the same framing to a buffer already in memory: the payload starts at index
            // 2 and is length - 2 bytes long.
            var length = BitConverter.ToUInt16(rec, 0);
            if (length == 0) {
                return null;
            }
            var buffer = new byte[length - 2];
            Buffer.BlockCopy(rec, 2, buffer, 0, length - 2);
            return buffer;
        }
        catch (Exception e) {
            // Any exception ends in null rather than propagating. Examples are a prefix larger
            // than the array, or a prefix of 1, which gives a negative size.
            return null;
        }
    }
    #endregion 
}
