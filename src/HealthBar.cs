/*
 * Each frame it destroys itself once linkedActor is gone and counts showTime down. It then either
 * parks at x = -100 or sits at the actor plus offset, with its fill scaled to the health ratio.
 */
using UnityEngine;

// The bar over an actor: follows it, its fill shows health; heroes' always, others' after show().
public class HealthBar : MonoBehaviour
{
    public Actor linkedActor;
    public Transform fill;
    public Vector3 offset = new Vector3(0f, 2.2f, 0f);
    public float showTime;

    public void show()
    {
        // Three seconds counted in unscaled time, so the countdown runs even while game time is
        // slowed or paused.
        showTime = 3f;
    }

    void Update()
    {
        if (linkedActor == null)
        {
            Destroy(gameObject);
            return;
        }
        if (showTime > 0f)
        {
            showTime -= Time.unscaledDeltaTime;
        }
        Actor a = linkedActor;
        // Hidden when the actor is out of use or dead. A damaged enemy stays visible after
        // showTime ends: 80 of 100 health shows a fill of 0.8.
        if (!a.inUse || a.health <= 0f || !(a.isHero || showTime > 0f || a.health < a.stats.maxHealth))
        {
            transform.position = new Vector3(-100f, 0f, 0f);
            return;
        }
        transform.position = a.myTransform.position + offset;
        if (fill != null)
        {
            fill.localScale = new Vector3(Mathf.Clamp(a.health / a.stats.maxHealth, 0f, 1f), 1f, 1f);
        }
    }
}
