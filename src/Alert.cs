using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty MonoBehaviour component; it holds no fields and the public constructor does no work.
/// </summary>
public class Alert : MonoBehaviour
{
    public Alert() { }
}
