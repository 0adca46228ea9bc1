using UnityEngine;

// The battle map (tag "Map"): dims while an actor asks for it.
public class Background : MonoBehaviour
{
    public SpriteRenderer[] sprites = new SpriteRenderer[0];
    public bool dim;
    public float brightness = 1f;

    void Update()
    {
        brightness = Mathf.Lerp(brightness, dim ? .35f : 1f, Time.unscaledDeltaTime * 6f);
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].color = new Color(brightness, brightness, brightness, 1f);
        }
    }

    public void netDestroy()
    {
        Destroy(gameObject);
    }
}
