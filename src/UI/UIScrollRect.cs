using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// A ScrollRect whose members read under the project's names, for the UIExtensions overloads.
    /// </summary>
    public class UIScrollRect : ScrollRect
    {
        public RectTransform Content => content;
        public RectTransform Viewport => viewport;

        public float HorizontalNormalisedPosition
        {
            get => horizontalNormalizedPosition;
            set => horizontalNormalizedPosition = value;
        }

        public float VerticalNormalisedPosition
        {
            get => verticalNormalizedPosition;
            set => verticalNormalizedPosition = value;
        }
    }
}
