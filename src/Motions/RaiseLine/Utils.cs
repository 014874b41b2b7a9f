using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
    internal static class Utils
    {
        /// <summary>
        /// True with probability 1/n.
        /// </summary>
        public static bool Hit(int n)
        {
            return Random.Range(0, n) == 0;
        }

        /// <summary>
        /// The screen in world units (one unit per pixel).
        /// </summary>
        public static Rect ScreenSize()
        {
            return new Rect(0, 0, Screen.width, Screen.height);
        }
    }
}
