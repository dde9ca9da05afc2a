using UnityEngine;

namespace QualeVo.RHCP.UI
{
    /// <summary>
    /// Mobile notch-safe region: drives its own <see cref="RectTransform"/> anchors from
    /// <see cref="Screen.safeArea"/> and re-applies when the safe area or resolution changes.
    /// Must own its RectTransform (nothing else should author anchors on it).
    /// </summary>
    [AddComponentMenu("BoneCracker Games/RHCP/UI/Safe Area")]
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class RHCP_SafeArea : MonoBehaviour
    {
        private RectTransform rt;

        private Rect lastSafeArea;
        private int lastWidth;
        private int lastHeight;

        private void OnEnable()
        {
            // Cached in OnEnable because Apply also runs from Update.
            rt = (RectTransform)transform;
            Apply();
        }

        private void Update()
        {
            // Polled every frame, because rotation or resize changes the safe area without raising
            // any event.
            if (Screen.safeArea != lastSafeArea || Screen.width != lastWidth || Screen.height != lastHeight)
                Apply();
        }

        private void Apply()
        {
            int width = Screen.width;
            int height = Screen.height;
            // A zero-size screen would divide by zero below, so nothing is applied and the cached
            // values stay stale, retrying next frame.
            if (width <= 0 || height <= 0)
                return;

            lastSafeArea = Screen.safeArea;
            lastWidth = width;
            lastHeight = height;

            Vector2 min = lastSafeArea.position;
            Vector2 max = lastSafeArea.position + lastSafeArea.size;

            // Pixels are normalised to 0..1 anchors; on 1000 px width, a safe area starting at x
            // 50 gives 0.05.
            min.x /= width;
            min.y /= height;
            max.x /= width;
            max.y /= height;

            rt.anchorMin = min;
            rt.anchorMax = max;
            // Zero offsets make the rect fill its anchors exactly, so only the safe-area anchors
            // decide its size.
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
    }
}
