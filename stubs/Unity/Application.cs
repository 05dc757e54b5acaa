// Stand-in for Unity's Application: a player (not the editor) whose data folder is a per-user folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor { get { return false; } }

        public static string persistentDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d"); }
        }
    }
}
