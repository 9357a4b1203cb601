/*
 * Once a second, on a System.Timers.Timer, ages every entry in the shared OnLineState.olsi list.
 * Each entry's outtime counts up to 15, and after that the entry is marked offline. The tick runs
 * on a thread-pool thread and locks the list object, so other code that touches the list has to
 * lock the same object.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class HeartBeatTimer {
    private System.Timers.Timer timer;
    public HeartBeatTimer() {
        timer = new System.Timers.Timer();
        timer.Elapsed += new System.Timers.ElapsedEventHandler(displayTimeEvent);
        timer.Interval = 1000;      //执行间隔时间,单位为毫秒; 这里实际间隔为1秒  
        timer.AutoReset = true;     //设置是执行一次（false）还是一直执行(true)；  
        timer.Start();                 //是否执行System.Timers.Timer.Elapsed事件 
        timer.Enabled = true;       //是否触发Elapsed事件
    }
    /// <summary>
    /// 定时关闭连接
    /// </summary>
    public void stop() {
        timer.Stop();                 //是否执行System.Timers.Timer.Elapsed事件
        timer.Close();
        timer.Dispose();            //释放资源 
        Debug.Log(" 超时关闭客户端连接 ");
    }
    private void displayTimeEvent(object source, System.Timers.ElapsedEventArgs e) {
        List<OnLineStateInfo> li = OnLineState.olsi;
        lock (li) {
            foreach (OnLineStateInfo item in li) {
                // outtime stops at 15, so the entry keeps being marked offline on every later tick
                // until something else lowers outtime.
                if (item.outtime < 15) {
                    item.outtime++;
                }
                else {
                    item.onLineState = false;
                }
            }
        }
    }
}
