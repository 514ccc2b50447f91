// Stand-ins for devices: the webcam (one camera when the player is given a picture for it, whose
// frame is that picture; none otherwise) and the touch screen keyboard (opening it reads the typed
// text as the next line of standard input, after which it is done).
using System;
using System.IO;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name;
    }

    public class WebCamTexture : Texture
    {
        /// <summary>The picture the one camera sees; null: no camera.</summary>
        public static string DeviceFile;
        readonly Texture2D frame = new Texture2D(2, 2);

        public WebCamTexture(string deviceName) { name = deviceName; }

        public static WebCamDevice[] devices
        {
            get { return DeviceFile == null ? new WebCamDevice[0] : new[] { new WebCamDevice { name = "webcam" } }; }
        }

        public override int width { get { return frame.width; } }
        public override int height { get { return frame.height; } }

        public void Play()
        {
            if (DeviceFile != null && !frame.LoadImage(File.ReadAllBytes(DeviceFile))) Debug.LogError("Webcam: no picture in " + DeviceFile);
        }

        public Color32[] GetPixels32() { return frame.GetPixels32(); }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable }

    public class TouchScreenKeyboard
    {
        public static bool hideInput;
        public string text { get; private set; }
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            Console.WriteLine("Keyboard: type the text");
            return new TouchScreenKeyboard { text = Console.ReadLine() ?? string.Empty, done = true };
        }
    }
}
