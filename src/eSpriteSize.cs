/// <summary>
/// Sprite size sets; the names are the line prefixes of the sprite catalog list.
/// </summary>
public enum eSpriteSize
{
    Small,
    Big,
    Huge,
}
