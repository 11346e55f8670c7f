// Tient lieu des paquets d'interface d'Unity : UI, événements, TextMeshPro et 2D SpriteShape.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> persistent = new();
        private readonly List<UnityAction> runtime = new();

        public void AddListener(UnityAction call) => runtime.Add(call);

        // Un écouteur tel que l'éditeur l'enregistre : Instantiate le copie en pointant sur la copie de sa cible.
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);

        public void Invoke()
        {
            foreach (var call in persistent.Concat(runtime).ToArray())
                call();
        }

        internal UnityEvent Clone(Dictionary<Object, Object> map)
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType());
            foreach (var call in persistent)
                copy.persistent.Add(call.Target is Object target && map.TryGetValue(target, out var to)
                    ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), to, call.Method)
                    : call);
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Carries no data in this stub, unlike Unity's, which holds the pointer position and the
    /// pressed button.
    /// </summary>
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new();

        internal override string Describe() => interactable ? " (bouton)" : " (bouton inactif)";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;

        internal override string Describe() => !enabled ? " (image cachée)" : sprite ? $" image:{sprite.name ?? "?"}" : "";
    }

    public class Slider : Behaviour
    {
        /// <summary>
        /// Plain fields with no clamping, unlike Unity, where setting value clamps it to the
        /// minValue to maxValue range and raises onValueChanged.
        /// </summary>
        public float minValue, maxValue = 1, value;

        internal override string Describe() => $" [{value:0.#}/{maxValue:0.#}]";
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
    }

    public class VerticalLayoutGroup : Behaviour
    {
        public float spacing;
    }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize, spacing;

        internal override string Describe() => $" cellule:{cellSize}";
    }
}

namespace TMPro
{
    using UnityEngine;

    public struct VertexGradient
    {
        public Color topLeft, topRight, bottomLeft, bottomRight;

        public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomLeft = bottomLeft;
            this.bottomRight = bottomRight;
        }
    }

    public class TMP_Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public float fontSize = 36;
        public bool enableVertexGradient;
        public VertexGradient colorGradient;

        internal override string Describe() => $" «{text}»" + (enableVertexGradient ? " (dégradé)" : "");
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.U2D
{
    public class Spline
    {
        private readonly List<(Vector3 position, float height)> points = new();

        public void Clear() => points.Clear();
        public int GetPointCount() => points.Count;
        public void InsertPointAt(int index, Vector3 point) => points.Insert(index, (point, 1));
        public void SetPosition(int index, Vector3 point) => points[index] = (point, points[index].height);
        public void SetHeight(int index, float value) => points[index] = (points[index].position, value);
    }

    public class SpriteShapeController : Behaviour
    {
        public Spline spline = new();

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which builds the shape's mesh from the spline.
        /// </summary>
        public void BakeMesh() { }
    }
}
