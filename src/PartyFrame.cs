/*
 * Keeps a frame's portrait, border and health bar in step with its hero and with MotherBrain's
 * selectedHero. Update recolours the border only when the selection changes, tracking the last
 * state in selected. hide() unlinks the hero, which stops Update until linkedActor is set again.
 */
using UnityEngine;

// A hero's frame at the screen edge: its portrait and health; MotherBrain's input reads linkedActor
// when the frame (on a controllableHeroes layer) is tapped or dragged onto.
public class PartyFrame : MonoBehaviour
{
    public MotherBrain motherBrain;
    public Actor linkedActor;
    public SpriteRenderer portrait;
    public SpriteRenderer border;
    public Transform healthFill;
    public bool selected;

    public void hide()
    {
        linkedActor = null;
        portrait.enabled = false;
        if (border != null)
        {
            border.enabled = false;
        }
        // Moving to layer 0 takes the frame off the layer that input looks for, so a hidden frame
        // can't be tapped.
        gameObject.layer = 0;
    }

    public void deselect()
    {
        selected = false;
        // Also re-shows the portrait and border that hide() turned off.
        portrait.enabled = true;
        if (border != null)
        {
            border.enabled = true;
            border.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    void Update()
    {
        if (linkedActor == null || motherBrain == null)
        {
            return;
        }
        if (motherBrain.selectedHero == linkedActor && !selected)
        {
            selected = true;
            if (border != null)
            {
                border.color = new Color(1f, .85f, .2f, 1f);
            }
        }
        else if (motherBrain.selectedHero != linkedActor && selected)
        {
            deselect();
        }
        portrait.color = linkedActor.health > 0f ? new Color(1f, 1f, 1f, 1f) : new Color(.3f, .3f, .3f, 1f);
        if (healthFill != null)
        {
            // A hero at 45 of 150 health gets a fill scale of 0.3; the clamp keeps overhealed or
            // negative values within 0 to 1.
            healthFill.localScale = new Vector3(Mathf.Clamp(linkedActor.health / linkedActor.stats.maxHealth, 0f, 1f), 1f, 1f);
        }
    }
}
