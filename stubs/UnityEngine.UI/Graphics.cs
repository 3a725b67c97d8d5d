// Stand-in for Unity's UnityEngine.UI graphics (Graphic, Text, Image, RawImage, effects, CanvasScaler, LayoutElement): values held, no mesh or layout built.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => GetComponent<RectTransform>();
        /// <summary>Whether a point hits this graphic; the stand-in has no raycaster calling it.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => raycastTarget;
        /// <summary>Where a graphic fills its mesh; nothing calls it in the stand-in (no rendering).</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>The vertices a graphic would draw; held only.</summary>
    public class VertexHelper
    {
        readonly System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>();
        public void Clear() => vertices.Clear();
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    public class Outline : Shadow { }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
    }
}
