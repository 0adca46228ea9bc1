using UnityEngine;

/// <summary>
/// The tutorial's pointing finger: activate() makes it travel from one transform (plus an offset)
/// to another, over and over; setting active to false parks it out of view.
/// </summary>
public class Finger : MonoBehaviour
{
    public bool active;
    const float period = 1.5f;
    Transform from, to;
    Vector3 fromOffset, toOffset;
    float timer;

    public void activate(Transform from, Transform to, Vector3 fromOffset, Vector3 toOffset)
    {
        this.from = from;
        this.to = to;
        this.fromOffset = fromOffset;
        this.toOffset = toOffset;
        timer = 0;
        active = true;
    }

    void Update()
    {
        if (!active)
        {
            transform.position = new Vector3(-100f, 0f, 0f);
            return;
        }
        // Moves for the first two thirds of each period, then rests on the target.
        timer = (timer + Time.deltaTime) % period;
        float t = Mathf.Clamp01(timer / (period * 0.66f));
        transform.position = Vector3.Lerp(from.position + fromOffset, to.position + toOffset, t);
    }
}
