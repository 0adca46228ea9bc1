using UnityEngine;

/// <summary>
/// A visual effect that waits out of view: Play shows it at a position (following the parent
/// transform when one is given), endEffect parks it again at x = -100.
/// </summary>
public class Effect : MonoBehaviour
{
    public Transform myTransform;
    Transform following;
    Vector3 offset;

    void Awake()
    {
        myTransform = transform;
        endEffect();
    }

    public void Play(Vector3 position, Transform parent, float scale)
    {
        following = parent;
        if (parent != null)
        {
            offset = position - parent.position;
        }
        myTransform.position = position;
        myTransform.localScale = new Vector3(scale, scale, scale);
    }

    public void endEffect()
    {
        following = null;
        myTransform.position = new Vector3(-100f, myTransform.position.y, myTransform.position.z);
    }

    void Update()
    {
        if (following != null)
        {
            myTransform.position = following.position + offset;
        }
    }
}
