using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Loads the still pictures of decorations: the thumbnail sprite, or a graphic object showing it.
    /// </summary>
    public static class CollectionNpcGraphicLoader
    {
        public static Sprite GetDecorationThumbnailSprite(string decorationId)
        {
            return PlaceholderArt.CreateSprite(decorationId);
        }

        /// <summary>
        /// Creates the graphic under parent, shows the decoration's thumbnail on it and hands it to
        /// onLoaded.
        /// </summary>
        public static void GetGraphicInstance(string decorationId, Action<CollectNpcGraphicController> onLoaded, Transform parent)
        {
            var graphicObject = new GameObject("NpcGraphic-" + decorationId);
            graphicObject.transform.SetParent(parent, false);

            var controller = graphicObject.AddComponent<CollectNpcGraphicController>();
            controller.SetSprite(GetDecorationThumbnailSprite(decorationId));

            if (onLoaded != null)
            {
                onLoaded(controller);
            }
        }
    }
}
