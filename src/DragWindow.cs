/*
 * Lets the user drag the window by holding the left mouse button outside UI buttons, except in
 * full screen. A press sets bIsDrag and release clears it; Win32Manager.DragWindow runs every
 * frame in between.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragWindow : MonoBehaviour {

    private bool bIsDrag = false;
    // Use this for initialization
    void Start () {
        DontDestroyOnLoad(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (GameState.bIsFullScreen == true)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (UITool.GetClickUIBtnObject() == null)
            {
                bIsDrag = true;
            }
            else
            {
                bIsDrag = false;
            }
        }
        if (bIsDrag == true) 
        {
            Win32Manager.DragWindow();
        }
        if (Input.GetMouseButtonUp(0))
        {
            bIsDrag = false;
        }
    }
}
