using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The game's art is not part of this project: every picture is a blank sprite named after
    /// what it would show.
    /// </summary>
    public static class PlaceholderArt
    {
        private const int SIZE = 8;

        public static Sprite CreateSprite(string name)
        {
            var texture = new Texture2D(SIZE, SIZE);
            texture.name = name;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, SIZE, SIZE), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
