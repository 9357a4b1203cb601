/// <summary>
/// Plain data holders. QueueInfo carries one received message through ReceptionQueue, where msgNum
/// selects the handler and actionId, actionParam and actionString go on to
/// MasterActionDisposeMessage. OnLineStateInfo describes one device's status as read by
/// Equipment.updateEquip.
/// </summary>
public class QueueInfo
{
    public int heartBeat;
    public int msgNum { get; set; }
    public int playTimelineTolerance;
    public int actionId;
    public int actionParam;
    public string actionString;
    public int onlineCount;
    public int workResult;
    public string xmlString;
}

public class OnLineStateInfo
{
    public bool onLineState { get; set; }
    public string equipmentID { get; set; }
    public string equipmentIP { get; set; }
    public string equipmentNum { get; set; }
    public string equipmentPower { get; set; }
    public string equipmentApp { get; set; }
    public string equipmentUsername { get; set; }
    public string equipmentState { get; set; }
    public string equipmentPart { get; set; }
    public string equipmentTime { get; set; }
    public string equipmentModel { get; set; }
    public bool over { get; set; }
    public int outtime { get; set; }
    /// <summary>
    /// The default of -1 is neither 0 nor 3, so updateEquip treats a device without a wear report
    /// as not worn.
    /// </summary>
    public int equipmentWear { get; set; } = -1;
}
