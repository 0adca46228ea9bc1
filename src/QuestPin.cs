using UnityEngine;

/// <summary>
/// A quest marker on the map. init() clears it and hides it; activate() gives it a quest and shows
/// it with its icon and level. MainMenu opens the pin nearest the centre of the view. Its tap
/// collider sits two levels below it (pin / graphic / button).
/// </summary>
public class QuestPin : MonoBehaviour
{
    public int zone = -1, quest;
    public bool boss, arena, isOpen;
    public Transform myTransform;
    public SpriteRenderer iconRenderer;
    public TextMesh levelText;

    void Awake()
    {
        myTransform = transform;
    }

    public void init()
    {
        zone = -1;
        close();
        gameObject.SetActive(false);
    }

    public void activate(int level, int zone, int quest, Sprite icon, bool boss, bool arena)
    {
        this.zone = zone;
        this.quest = quest;
        this.boss = boss;
        this.arena = arena;
        iconRenderer.sprite = icon;
        levelText.text = level.ToString();
        gameObject.SetActive(true);
    }

    public void open()
    {
        isOpen = true;
        transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
    }

    public void close()
    {
        isOpen = false;
        transform.localScale = new Vector3(1f, 1f, 1f);
    }
}
