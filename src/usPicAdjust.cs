/*
 * Moves a RectTransform between its normal parent and a full-screen parent, switching the device
 * to landscape full screen and back.
 */
using UnityEngine;
using UnityEngine.UI;

public class usPicAdjust : MonoBehaviour {
    public RectTransform par;
    public Transform fullpar;
    public Transform sourcepar;

    private bool isMirrorFullScreen = false;
    private Vector2 offsetMax;
    private Vector2 offsetMin;
    private ScreenOrientation screenOrientation;
    // Use this for initialization
    void Start() {
        
    }

    public void Resize(){
        
        isMirrorFullScreen = !isMirrorFullScreen;
        if (isMirrorFullScreen) {
            // Orientation and offsets are captured before reparenting, and only when entering full
            // screen, so leaving restores the layout from just before. The zero offsets then make
            // par match its anchors inside fullpar.
            screenOrientation = Screen.orientation;
            offsetMax = par.offsetMax;
            offsetMin = par.offsetMin;
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            par.SetParent(fullpar);
            par.offsetMax = new Vector2(0, 0);
            par.offsetMin = new Vector2(0, 0);
            Screen.fullScreen = true;
        }
        else {
            par.SetParent(sourcepar);
            Screen.orientation = screenOrientation;
            par.offsetMax = offsetMax;
            par.offsetMin = offsetMin;
            Screen.fullScreen = false;
        }
    }


    
    private void setMaxSize() {
       
    }
    void OnDisable() {
        
    }
}
