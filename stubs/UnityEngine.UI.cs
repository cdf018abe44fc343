// Plain stand-in of Unity's UI components (UnityEngine.UI): only the members the scripts use.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour { }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }
}
