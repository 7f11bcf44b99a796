/*
 * Gets or sets the drawing colour and draws textures into rectangles, whole or by texture
 * coordinates.
 */
using CallersBane.Client.Expansion;
using UnityEngine;

namespace Gui
{
    public interface IGui
    {
        void SetColor(Color color);

        Color GetColor();

        void DrawTexture(Rect dst, Texture tex);
        void DrawTextureWithTexCoords(Rect dst, Texture tex, Rect texCoords);    
    }
}
