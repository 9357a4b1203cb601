using UnityEngine;

/// <summary>
/// The command a control-panel button stands for; usController.OnGUI compares it with the chosen one.
/// </summary>
public class selectState : MonoBehaviour
{
    public string com;
}
