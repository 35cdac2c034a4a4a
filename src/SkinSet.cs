/*
 * Groups a theme's background image, block and shadow sprites, road textures and colors.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class SkinSet
{
    public Image bg;
    public Color blockColor;
    public Sprite blockSprite;
    public Sprite shadowSprite;
    public Texture psTexture;
    public Texture road;
    public Color roadColor;
}
