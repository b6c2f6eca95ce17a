/*
 * Base class for scene entry scripts. Awake stores the first Canvas tagged MainCanvas in canvas,
 * leaving it null if none is found, and then calls the subclass's Init, so Init can use canvas.
 */
using UnityEngine;

public abstract class StartUp : MonoBehaviour
{
    protected Canvas canvas;
    protected abstract void Init();

    protected virtual void Awake()
    {
        Canvas[] objs = FindObjectsOfType<Canvas>();

        foreach (Canvas item in objs)
        {
            if (item.tag == "MainCanvas")
            {
                canvas = item;
                break;
            }
        }
        Init();
    }
}
