using UnityEngine;

/// <summary>
/// 控制面板按钮上的命令名; usController.OnGUI 用它判断哪个按钮对应当前选中的命令
/// </summary>
public class selectState : MonoBehaviour
{
    public string com;
}
