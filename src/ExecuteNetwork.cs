/*
 * Starts a background thread that drains ReceptionQueue about every millisecond until
 * usController.exited becomes true, so queued handlers run off Unity's main thread.
 */
using System.Threading;
using UnityEngine;

public class ExecuteNetwork : MonoBehaviour
{
    Thread t;
    void Start()
    {
        usController.exited = false;
        t = new Thread(() =>
        {
            while (!usController.exited)
            {
                ReceptionQueue.readQueue();
                Thread.Sleep(1);
            }
            Debug.LogError("execute exit");
        });
        t.Start();
    }

}
