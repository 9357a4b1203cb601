/*
 * Pauses or resumes the course from a toggle. Turning it on swaps to the second panel, sets the
 * label to 继续课程 and sends action 31 with 1 to the master; turning it off reverses this and sends
 * 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class toggleext : MonoBehaviour {
    public GameObject one;
    public GameObject two;
    public Text lable;
    // Use this for initialization
    void Start() {

    }

    public void OnChanged(bool b) {
        if (b) {
            one.SetActive(false);
            two.SetActive(true);
            lable.text = "继续课程";
            SocketMessage.loopsendMasterAction(31, 1, "", true);
        }
        else {
            one.SetActive(true);
            two.SetActive(false);
            lable.text = "暂停课程";
            SocketMessage.loopsendMasterAction(31, 0, "", true);
        }
    }
}
