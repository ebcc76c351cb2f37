using UnityEngine;

namespace QuameVio.Lannodex
{
    public static class Extensions
    {
        /// <summary>
        /// True when some part of the rect lies inside the camera's viewport (0..1 on both axes):
        /// a world corner inside it, or a rect spanning it.
        /// </summary>
        public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            if (rectTransform == null || camera == null)
            {
                return false;
            }

            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Vector3 min = camera.WorldToViewportPoint(corners[0]);
            Vector3 max = min;
            for (int i = 1; i < corners.Length; i++)
            {
                Vector3 viewportPoint = camera.WorldToViewportPoint(corners[i]);
                min = Vector3.Min(min, viewportPoint);
                max = Vector3.Max(max, viewportPoint);
            }

            return min.x <= 1F && max.x >= 0F && min.y <= 1F && max.y >= 0F;
        }

        /// <summary>
        /// Sets the layer of the object and of everything below it. Without includeInactive an
        /// inactive object is skipped together with its children.
        /// </summary>
        public static void SetLayerForChildren(this GameObject gameObject, int layer, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf)
            {
                return;
            }

            gameObject.layer = layer;
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetLayerForChildren(layer, includeInactive);
            }
        }
    }
}
