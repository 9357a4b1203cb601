/*
 * Asks the Windows wininet library whether the machine reports a network connection; it can only
 * run where wininet.dll is available.
 */
using System.Runtime.InteropServices;

namespace wishTool.Internet
{
    public static class CheckInternet
    {
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        extern private static bool InternetGetConnectedState(int Description, int ReservedValue);

        /// <summary>
        /// 判断用户客户端是否有连接网络
        /// </summary>
        /// <returns></returns>
        public static bool IsConnectInternet()
        {
            //返回true表示有网络
            //返回false表示无网络
            int description = 0;
            // A true result says only that a connection is present, not that a given server can be
            // reached.
            return InternetGetConnectedState(description, 0);
        }
    }
}
