// Stand-in for the few UnityEngine members the mod calls; not the engine.
using System;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
    }

    public enum TextAnchor { UpperLeft, MiddleLeft }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public static class Application
    {
        // Stands in for the browser.
        public static void OpenURL(string url) => Console.WriteLine("Opening " + url);
    }
}
