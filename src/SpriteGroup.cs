using UnityEngine;

/// <summary>
/// The sprite parts of a hero figure: sprites lists its renderers, weaponSprites and handleSprites
/// the indices in it that show the equipped weapon and its handle.
/// </summary>
public class SpriteGroup : MonoBehaviour
{
    public int[] weaponSprites = new int[0], handleSprites = new int[0];
    public SpriteRenderer[] sprites = new SpriteRenderer[0];
}
