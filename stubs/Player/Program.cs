// Stand-in of the Unity player: loads StartScene, runs about 60 frames a second until
// Application.Quit, and does one typed command (from standard input) between frames.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Player
{
    [DllImport("user32.dll")]
    static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    static extern bool IsIconic(IntPtr hWnd);

    [DllImport("user32.dll")]
    static extern bool IsZoomed(IntPtr hWnd);

    public static void Main(string[] args)
    {
        // gb2312 and the other code pages, which Unity's runtime has.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        int data = Array.IndexOf(args, "--data");
        if (data >= 0)
        {
            Application.dataPath = Path.GetFullPath(args[data + 1]);
        }
        Scenes.Register();
        EngineLoop.LoadScene("StartScene");

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            lines.Enqueue("quit");
        });
        reader.IsBackground = true;
        reader.Start();
        while (!EngineLoop.quit)
        {
            string line;
            if (lines.TryDequeue(out line))
            {
                Run(line);
            }
            EngineLoop.Frame();
            Thread.Sleep(16);
        }
    }

    // One command of PROJECT.md's "Player commands".
    public static void Run(string line)
    {
        string[] words = line.Trim().Split(' ', 3);
        try
        {
            switch (words[0])
            {
                case "show":
                    Show(words.Length > 1 ? Find(words[1]) : null);
                    break;
                case "click":
                    Click(Find(words[1]));
                    break;
                case "point":
                    Point(Find(words[1]), Enum.Parse<EventTriggerType>(words[2]));
                    break;
                case "type":
                    Find(words[1]).GetComponent<InputField>().text = words.Length > 2 ? words[2] : string.Empty;
                    break;
                case "key":
                    Input.PressKey(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "press":
                    EventSystem.current.pointerTarget = words.Length > 1 ? Find(words[1]).gameObject : null;
                    Input.MouseButton(true);
                    break;
                case "release":
                    Input.MouseButton(false);
                    break;
                case "wait":
                    EngineLoop.RunUntil(() => false, float.Parse(words[1]));
                    break;
                case "quit":
                    Application.Quit();
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("commands: show [PATH], click PATH, point PATH EVENT, type PATH TEXT, key KEYCODE, press [PATH], release, wait SECONDS, quit");
                    break;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(line + ": " + ex.Message);
        }
    }

    // PATH runs from a scene root, e.g. Canvas/LoginView/BottomPanel/btnLogin.
    public static Transform Find(string path)
    {
        string[] names = path.Split('/', 2);
        foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (root.parent == null && root.name == names[0])
            {
                Transform t = names.Length > 1 ? root.Find(names[1]) : root;
                if (t != null && t.gameObject.activeInHierarchy)
                {
                    return t;
                }
            }
        }
        throw new ArgumentException("no active object there");
    }

    static void Click(Transform t)
    {
        for (Transform p = t; p != null; p = p.parent)
        {
            CanvasGroup group = p.GetComponent<CanvasGroup>();
            if (group != null && !group.blocksRaycasts)
            {
                throw new ArgumentException("it takes no clicks");
            }
        }
        // Click calls the Button and the Toggle directly and checks only
        // CanvasGroup.blocksRaycasts, whereas a Unity click goes through a raycast, so an object
        // covered by another or without a raycast target still takes the click here.
        Button button = t.GetComponent<Button>();
        if (button != null && button.interactable)
        {
            button.onClick.Invoke();
        }
        Toggle toggle = t.GetComponent<Toggle>();
        if (toggle != null && toggle.interactable)
        {
            toggle.isOn = !toggle.isOn;
        }
        // Here Button.onClick has already run before the PointerDown entries fire, and no
        // PointerUp is sent; in Unity, pointer down comes first, and the click follows pointer up.
        Point(t, EventTriggerType.PointerDown);
        Point(t, EventTriggerType.PointerClick);
    }

    static void Point(Transform t, EventTriggerType type)
    {
        EventTrigger trigger = t.GetComponent<EventTrigger>();
        if (trigger != null)
        {
            foreach (EventTrigger.Entry entry in trigger.triggers.ToArray())
            {
                if (entry.eventID == type)
                {
                    // The event data carries no position, button or press target, unlike the data
                    // Unity's EventSystem fills in for a real pointer event.
                    entry.callback.Invoke(new PointerEventData(EventSystem.current));
                }
            }
        }
    }

    static void Show(Transform t)
    {
        if (t != null)
        {
            Show(t, 0);
            return;
        }
        foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (root.parent == null)
            {
                Show(root, 0);
            }
        }
        IntPtr window = GetActiveWindow();
        Console.WriteLine("window: " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " full screen" : string.Empty)
            + (IsIconic(window) ? " minimized" : IsZoomed(window) ? " maximized" : " normal"));
    }

    static void Show(Transform t, int depth)
    {
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        StringBuilder line = new StringBuilder(new string(' ', depth * 2) + t.name);
        foreach (Component c in t.GetComponents<Component>())
        {
            if (c is Text text)
            {
                line.Append(" \"" + text.text + "\"");
            }
            else if (c is InputField input)
            {
                line.Append(" [" + input.text + "]" + (input.isFocused ? " focused" : string.Empty));
            }
            else if (c is Toggle toggle)
            {
                line.Append(toggle.isOn ? " (on)" : " (off)");
            }
            else if (c is Slider slider)
            {
                line.Append(" " + slider.value.ToString("0.00"));
            }
            else if (c is Image image && image.sprite != null)
            {
                line.Append(" sprite=" + image.sprite.name);
            }
            else if (c is Selectable selectable && !selectable.interactable)
            {
                line.Append(" (disabled)");
            }
        }
        if (t.localScale.x != 1 || t.localPosition.x != 0)
        {
            line.Append(" scale=" + t.localScale.x.ToString("0.00") + " x=" + t.localPosition.x.ToString("0.0"));
        }
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++)
        {
            Show(t.GetChild(i), depth + 1);
        }
    }
}
