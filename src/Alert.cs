using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty MonoBehaviour component; it holds no fields.
/// </summary>
public class Alert : MonoBehaviour
{
}
