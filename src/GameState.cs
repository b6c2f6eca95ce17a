/*
 * Holds static state shared across the app; DragWindow reads bIsFullScreen to turn dragging off.
 */
using UnityEngine;
using UnityEngine.UI;
using BelnoTia.Common.DEncrypt;

public class GameState {

    public static bool bIsFullScreen = false;

    public static string sUserName= null;
    public static string sPassword = null;

    public static string sKey = null;
}
