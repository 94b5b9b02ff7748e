// Stand-in for the parts of Unity's UnityEngine that the plug-in calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Object, this one overloads neither == nor the bool conversion, so null checks
    /// see only real null references.
    /// </summary>
    public class Object
    {
    }

    public class MonoBehaviour : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        // Nothing is packed as a Unity resource here, so nothing is found.
        public static Object Load(string path, Type systemTypeInstance)
        {
            return null;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public void Set(float newX, float newY)
        {
            x = newX;
            y = newY;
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

        public float xMin => x;
        public float xMax => x + width;
        public float yMin => y;
        public float yMax => y + height;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }
    }
}
