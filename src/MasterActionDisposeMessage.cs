/*
 * Routes a received master action: action id 100 raises doSetEquipmentAndIP with the param and
 * string, and every other id is ignored.
 */
using UnityEngine;

public class MasterActionDisposeMessage
{
    public delegate void DoSetEquipmentAndIP(int state,string IP);
    public static event DoSetEquipmentAndIP doSetEquipmentAndIP;

    public static void dispose(int actionId, int actionParam, string actionString)
    {
        if (actionId == 100)
        {
            doSetEquipmentAndIP(actionParam, actionString);
        }
    }
}
