/*
 * Two helpers for Unity UI input: one attaches a callback to an EventTrigger, adding the component
 * when it is absent, and the other raycasts the mouse position through the current EventSystem to
 * find a Button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITool
{
    /// <summary>
    /// 给物体添加EventTrigger事件，没有EventTrigger时添加组件
    /// </summary>
    public static void AddTriggersListener(GameObject obj, EventTriggerType eventID, UnityAction<BaseEventData> action)
    {
        EventTrigger trigger = obj.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = obj.AddComponent<EventTrigger>();
        }
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventID;
        entry.callback.AddListener(action);
        // Each call adds a new entry, so registering the same action twice runs it twice.
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// 获取鼠标下带Button的物体，没有时返回null
    /// </summary>
    public static GameObject GetClickUIBtnObject()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        // RaycastAll sorts hits front to back, so the topmost object carrying a Button wins; a hit
        // on a child such as a label has no Button itself and is passed over.
        foreach (RaycastResult result in results)
        {
            if (result.gameObject.GetComponent<Button>() != null)
            {
                return result.gameObject;
            }
        }
        return null;
    }
}
