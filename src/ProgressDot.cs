using UnityEngine;

// One pull of the quest in the progress bar: grows while it is the current pull, marked when
// cleared, the bar shown or faded; MotherBrain animates it through RemoteUpdate.
public class ProgressDot : MonoBehaviour
{
    public GameObject myGO;
    public Transform myTransform;
    public SpriteRenderer dot;
    public bool grow;
    public bool cleared;
    public bool show;
    public float alpha;

    public void RemoteUpdate()
    {
        float dt = Time.deltaTime;
        float size = grow ? 1.4f : 1f;
        myTransform.localScale = Vector3.Lerp(myTransform.localScale, new Vector3(size, size, size), dt * 8f);
        alpha = Mathf.Lerp(alpha, show ? 1f : 0f, dt * 6f);
        if (dot != null)
        {
            dot.color = cleared ? new Color(.3f, .9f, .3f, alpha) : new Color(1f, 1f, 1f, alpha);
        }
    }
}
