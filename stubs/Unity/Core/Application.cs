// Stand-in for the Unity engine: Application (version, URLs opened, quitting, frame rate).
using System;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Stand-in only: set once Quit was called; the host's loop stops then.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>Stand-in only: the last URL OpenURL was given (also printed as "OpenURL url").</summary>
        public static string LastOpenedUrl { get; private set; }

        public static string version { get; private set; } = "1.0";

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            LastOpenedUrl = url;
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            HasQuit = true;
            Console.WriteLine("Quit");
        }

        internal static void ResetState()
        {
            HasQuit = false;
            LastOpenedUrl = null;
            targetFrameRate = -1;
        }
    }
}
