// Stand-in for the Unity engine (UnityEngine): Input, Screen, Time, Application, TouchScreenKeyboard and
// ScreenCapture, fed by the host. Not Unity's code: written from the callers and Unity's public API docs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
    }

    public struct Touch
    {
        public Touch(int fingerId, Vector2 position)
        {
            this.fingerId = fingerId;
            this.position = position;
        }

        public int fingerId { get; }
        public Vector2 position { get; }
    }

    public static class Input
    {
        static Touch[] touches = new Touch[0];
        static readonly bool[] mouseHeld = new bool[2], mouseDown = new bool[2];
        static readonly HashSet<string> keysPressed = new HashSet<string>(), keysDown = new HashSet<string>();

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        /// <summary>
        /// Only buttons 0 and 1 exist, so button 2 throws IndexOutOfRangeException; Unity also
        /// reports the middle button as 2.
        /// </summary>
        public static bool GetMouseButton(int button) => mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => mouseDown[button];
        public static bool GetKeyDown(string name) => keysDown.Contains(name);

        public static bool GetKeyDown(KeyCode key) => GetKeyDown(key.ToString().ToLowerInvariant());

        // Host side.
        public static void SetTouches(params Touch[] touches)
        {
            Input.touches = touches ?? new Touch[0];
        }

        // Button 0 is the left button, 1 the right.
        public static void SetMouse(Vector3 position, int button, bool held)
        {
            mousePosition = position;
            mouseDown[button] |= held && !mouseHeld[button];
            mouseHeld[button] = held;
        }

        public static void PressKey(string name)
        {
            keysPressed.Add(name);
        }

        internal static void BeginFrame()
        {
            keysDown.UnionWith(keysPressed);
            keysPressed.Clear();
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(mouseDown);
        }

        internal static void Clear()
        {
            EndFrame();
            keysPressed.Clear();
            touches = new Touch[0];
            Array.Clear(mouseHeld);
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen flag is ignored and the size changes at once; Unity applies the
            // change when the current frame ends.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// Empty unless the host sets it; Unity gives a writable per-application folder and has no
        /// public setter.
        /// </summary>
        public static string persistentDataPath { get; set; } = "";
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0,
    }

    public class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard current { get; internal set; }

        public string text { get; set; }
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            // The keyboard options are ignored.
            current = new TouchScreenKeyboard { text = text };
            return current;
        }

        // Host side: the player types the text and confirms, or cancels.
        public void Type(string text)
        {
            this.text = text;
            done = true;
            current = null;
        }

        public void Cancel()
        {
            wasCanceled = true;
            done = true;
            current = null;
        }
    }

    public static class ScreenCapture
    {
        // Nothing is rendered: writes a black PNG of the screen's size times superSize.
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            int scale = Math.Max(1, superSize), w = Screen.width * scale, h = Screen.height * scale;
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + w * 3];
                for (int y = 0; y < h; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            // The file is written immediately at the path as given; Unity writes it at the end of
            // the frame and, on mobile, under persistentDataPath.
            using var file = new BinaryWriter(File.Create(filename));
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            header.Write(BigEndian(w));
            header.Write(BigEndian(h));
            header.Write(new byte[] { 8, 2, 0, 0, 0 });
            Chunk(file, "IHDR", header.ToArray());
            Chunk(file, "IDAT", pixels.ToArray());
            Chunk(file, "IEND", new byte[0]);
        }

        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static void Chunk(BinaryWriter file, string type, byte[] data)
        {
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
            {
                body[i] = (byte)type[i];
            }
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
                }
            }
            file.Write(BigEndian(data.Length));
            file.Write(body);
            file.Write(BigEndian((int)~crc));
        }
    }
}
