// Stand-in of the Unity engine: values, time, input, screen, prefs, application, log, yield
// instructions, sprites and textures, and the plain components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;
        public static readonly Vector2 zero = new Vector2(0, 0);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
        public static readonly Vector3 one = new Vector3(1, 1, 1);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color green { get { return new Color(0, 1, 0); } }

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        KeypadEnter = 271
    }

    public static class Input
    {
        static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool mouseDown;
        static bool mouseUp;
        public static Vector3 mousePosition;

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only the left button, 0, is ever reported here, whereas Unity also reports the right
            // and middle buttons, 1 and 2.
            return button == 0 && mouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && mouseUp;
        }

        // The stand-in's own: what the player typed, seen during the next frame.
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        public static void MouseButton(bool down)
        {
            mouseDown |= down;
            mouseUp |= !down;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            mouseDown = false;
            mouseUp = false;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size shows at once here, whereas Unity applies a resolution change only when
            // the current frame has finished.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    // Kept in a file in the data folder.
    public static class PlayerPrefs
    {
        static string FilePath
        {
            get { return Application.dataPath + "/PlayerPrefs.json"; }
        }

        static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public static string GetString(string key)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            // Each SetString rewrites the whole file at once, while Unity keeps the change in
            // memory until PlayerPrefs.Save is called or the application quits.
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(Application.dataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
    }

    public static class Application
    {
        // Settable here, for the player's --data and the tests.
        public static string dataPath { get; set; } = Path.GetFullPath("Data");

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        public static void OpenURL(string url)
        {
            // This stub only logs the address, while Unity opens it in the system's browser or
            // handler.
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            foreach (MonoBehaviour mb in EngineLoop.behaviours.ToArray())
            {
                if (!mb.destroyed)
                {
                    mb.SendMessage("OnApplicationQuit");
                }
            }
            EngineLoop.quit = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Width and height from a PNG or JPEG header; 8 x 8 when neither is found, as the engine
        // shows an image it can't read.
        internal static Texture2D FromImage(byte[] data)
        {
            if (data.Length > 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                return new Texture2D(BigEndian(data, 16, 4), BigEndian(data, 20, 4));
            }
            for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length; i += 2 + BigEndian(data, i + 2, 2))
            {
                if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
                {
                    return new Texture2D(BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
                }
            }
            return new Texture2D(8, 8);
        }

        static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            // The rect and pivot are ignored, and the name is set to the texture's size, such as
            // 640x480; Unity's sprite keeps the given rect and pivot.
            sprite.name = texture.width + "x" + texture.height;
            return sprite;
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Animator : Behaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene is built at the frame's end.
        public static void LoadScene(string sceneName)
        {
            EngineLoop.pendingScene = sceneName;
        }
    }
}
