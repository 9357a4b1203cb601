/*
 * Holds received messages in a synchronized queue. Producers add to it through AddQueue, and
 * readQueue, run repeatedly by the ExecuteNetwork thread, drains it and dispatches message 1009 to
 * MasterActionDisposeMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReceptionQueue
{
    /// <summary>
    /// A synchronized non-generic Queue, written by producers and drained by the ExecuteNetwork
    /// thread.
    /// </summary>
    public static Queue queue = Queue.Synchronized(new Queue());

    public static void AddQueue(QueueInfo queueInfo)
    {
        queue.Enqueue(queueInfo);
    }

    public static void readQueue()
    {
        try
        {
            // Processes only the number of items present when the pass starts, so items added
            // during the pass wait for the next call. An exception ends the pass, is logged, and
            // leaves the remaining items for the next call.
            for (int i = queue.Count; i > 0; i--)
            {
                QueueInfo queueInfoTemp = (QueueInfo)ReceptionQueue.queue.Dequeue();
                // A null entry ends the current pass.
                if (queueInfoTemp == null)
                    break;
                // Only msgNum 1009 is handled. Other messages are dequeued and dropped.
                switch (queueInfoTemp.msgNum)
                {
                    case 1009:
                        MasterActionDisposeMessage.dispose(queueInfoTemp.actionId, queueInfoTemp.actionParam, queueInfoTemp.actionString);

                        break;
                    default:
                        break;
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e.ToString());
        }
    }
}
