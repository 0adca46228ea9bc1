using UnityEngine;
using static SceneBuilder;

/// <summary>
/// The "main" scene (a battle): MotherBrain's camera, the battlefield borders and positions, the
/// interface and the layers its LayerMasks use. The camera looks down 30 degrees at the origin from
/// 30 units away (orthographic, size 6.2 at 16:9), so the ground (y = 0) point (x, 0, z) shows at
/// (x, z / 2) from the centre; the interface lies in planes facing the camera a few units before it.
/// </summary>
public static class BattleLayout
{
    // Layers. Hero prefabs are on Hero, enemy prefabs on Enemy, hero minions (not controllable) on
    // Ally; MotherBrain moves the party frame of a controllable hero to layer 8 (Frame).
    public const int UI = 5, Frame = 8, Ally = 9, Hero = 10, Enemy = 11, Ground = 12;
    static readonly Vector3 camPos = new Vector3(0f, 15f, -25.98f), up = new Vector3(0f, 0.866f, 0.5f), forward = new Vector3(0f, -0.5f, 0.866f);

    // A point of the interface: (x, y) from the screen centre in world units (x -11..11, y -6.2..6.2), depth from the camera.
    static Vector3 View(float x, float y, float depth = 3f)
    {
        return camPos + new Vector3(x, 0f, 0f) + up * y + forward * depth;
    }

    public static MotherBrain Build(SceneBuilder b)
    {
        Database db = GameObject.Find("DATABASE").GetComponent<Database>();
        string[] lengths = { "partyFrames 4", "wavesClearedText 2", "arenaTotalsText 6", "arenaTotalsTextCentering 3", "progressDots 1",
            "heroQuickSelect 4", "levelUpSkillText 2", "itemTextTitle 2", "itemText 2", "bonuxXPFade 2", "currencyGainText 2",
            "currencyGainTitle 2", "currencyGainIcon 2", "currencyIcons 6", "xpBarFade 3", "xpGainText 2", "partyLevelText 2",
            "chaserLights 3", "abilityButtons 3", "abilityFlash 3", "abilityShades 3", "borders 4", "fingerInfo 5", "tutorialCircles 4",
            "tutorialFingers 2", "startPositions 4", "victoryPositions 4", "speakers 8", "deathEffects 8", "deflectEffects 8" };
        foreach (string l in lengths)
        {
            string[] p = l.Split(' ');
            b.lengths["MotherBrain." + p[0]] = int.Parse(p[1]);
        }
        foreach (string f in new[] { "heroQuickSelect", "tutorialCircles", "tutorialFingers" })
        {
            b.nullElements.Add("MotherBrain." + f);
        }
        foreach (string f in new[] { "MotherBrain.DB", "MotherBrain.activeBackground", "MotherBrain.selectedHero", "MotherBrain.arenaTotalTextBounds",
            "MotherBrain.waveMeshes", "MotherBrain.waveTransforms", "MotherBrain.levelUpSkillTextBound", "MotherBrain.currencyGainTextBounds",
            "MotherBrain.abilityColliders", "MotherBrain.abilityButtonRenderers", "FingerInfo.myLineRend", "FingerInfo.myDotRend",
            "FingerInfo.contactActor", "FingerInfo.releaseActor" })
        {
            b.unset.Add(f);
        }
        b.names["MotherBrain.abilityButtons"] = i => "Ability" + (i + 1);
        MotherBrain m = b.Script<MotherBrain>();

        P(m.cameraRoot, null, 0f, 0f, 0f);
        P(m.cameraLens, m.cameraRoot, camPos.x, camPos.y, camPos.z);
        m.cameraLens.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
        m.cameraLens.orthographicSize = 6.2f;
        m.UImask = SceneBuilder.Mask(UI);
        m.controllableHeroes = SceneBuilder.Mask(Frame, Hero);
        m.allyMask = SceneBuilder.Mask(Frame, Ally, Hero);
        m.enemyMask = SceneBuilder.Mask(Enemy);
        m.groundMask = SceneBuilder.Mask(Ground);
        m.healthbarPrefab = Resources.Load<GameObject>("HealthBar");

        // The battlefield: ground, borders (top z, bottom z, right x, left x), where heroes walk in to
        // and where they stand at the victory.
        b.Box("ground", null, 0f, -0.05f, Ground).GetComponent<BoxCollider>().size = new Vector3(40f, 0.1f, 30f);
        P(m.borders[0], null, 0f, 0f, 4f);
        P(m.borders[1], null, 0f, 0f, -6f);
        P(m.borders[2], null, 9.5f, 0f, 0f);
        P(m.borders[3], null, -9.5f, 0f, 0f);
        float[,] start = { { -3f, 1f }, { -5f, -1f }, { -3f, -3f }, { -5f, -5f } };
        for (int i = 0; i < 4; i++)
        {
            P(m.startPositions[i], null, start[i, 0], 0f, start[i, 1]);
            m.victoryPositions[i] = new Vector3(i < 2 ? 3f * i - 1.5f : 9f * i - 22.5f, 0f, -1f);
        }

        // The interface: party frames down the left, pause at the top right, the three specials at the
        // bottom, the pause menu (parked at y = 100 until opened), the progress dots at the top.
        for (int i = 0; i < 4; i++)
        {
            Vector3 v = View(-10.1f, 4.4f - 1.5f * i);
            SceneBuilder.Box(P(m.partyFrames[i], null, v.x, v.y, v.z).gameObject, 0, 1.2f, 1.2f);
        }
        Vector3 corner = View(10.2f, 5.4f);
        b.Box("pause", null, corner.x, corner.y, UI, 1f, 1f, corner.z);
        P(m.pauseMenuGroup, null, 0f, 100f, 0f);
        b.Box("resume", m.pauseMenuGroup, -2.5f, 0f, UI, 3f, 1.2f);
        b.Box("surrender", m.pauseMenuGroup, 2.5f, 0f, UI, 3f, 1.2f);
        m.abilityColliders = new Collider[3];
        m.abilityButtonRenderers = new SpriteRenderer[3];
        for (int i = 0; i < 3; i++)
        {
            Vector3 v = View(-2.4f + 2.4f * i, -5f);
            GameObject button = SceneBuilder.Box(P(m.abilityButtons[i], null, v.x, v.y, v.z).gameObject, UI, 1.8f, 1.8f);
            m.abilityColliders[i] = button.GetComponent<BoxCollider>();
            m.abilityButtonRenderers[i] = button.GetComponent<SpriteRenderer>();
            P(m.abilityFlash[i], button.transform, 0f, 0f, -0.05f);
            P(m.abilityShades[i], button.transform, 0f, 0f, -0.05f);
            P(m.chaserLights[i], button.transform, 0f, 0f, 0.05f);
        }
        Vector3 left = View(-11.02f, 6.2f, 2f);
        P(m.topLeftCorner, null, left.x, left.y, left.z);
        Vector3 right = View(11.02f, 6.2f, 2f);
        P(m.topRightCorner, null, right.x, right.y, right.z);
        Vector3 dots = View(0f, 5.3f, 2f) - left;
        P(m.progressDotGroup, m.topLeftCorner, dots.x, dots.y, dots.z);
        P(m.progressDots[0], m.progressDotGroup, -0.375f * (Mathf.Max(1, db.pullCount) - 1), 0f);
        System.Array.Resize(ref m.progressDots, Mathf.Max(1, db.pullCount));
        foreach (MotherBrain.FingerInfo finger in m.fingerInfo)
        {
            finger.myLineRend = SceneBuilder.Own<SpriteRenderer>(P(finger.myLine, null, -100f, 0f));
            finger.myDotRend = SceneBuilder.Own<SpriteRenderer>(P(finger.myDot, null, -100f, 0f));
        }
        Vector3 middle = View(0f, 0f, 1f);
        P(m.fader, null, middle.x, middle.y, middle.z);
        m.fader.transform.localScale = new Vector3(30f, 20f, 1f);
        m.fader.material.color = new Color(0f, 0f, 0f, 1f);

        // The arena wave counter: a label and the number (placed in Awake).
        TextMesh label = SceneBuilder.Own<TextMesh>(b.New("waveLabel", m.waveGroup, -0.6f, -0.5f).transform);
        label.text = "波数";
        P(m.waveText, m.waveGroup, 0.4f, -0.5f);
        m.waveTransforms = new[] { label.transform, m.waveText.transform };
        m.waveMeshes = new[] { Rend(label), Rend(m.waveText) };

        // Victory and defeat displays, parked at y = 100 until MotherBrain places them (the skill
        // point gain shows in place and grows from scale 0).
        P(m.xpFrame, null, 0f, 100f, 0f);
        P(m.xpBar, m.xpFrame, -1.5f, 0f);
        P(m.xpBarWhite, m.xpFrame, -1.5f, 0f, 0.02f);
        for (int i = 0; i < 3; i++)
        {
            P(m.xpBarFade[i], m.xpFrame, 0f, 0f, 0.05f);
        }
        P(m.xpGainDisplay, m.xpFrame, 0f, -0.4f).localScale = Vector3.zero;
        P(m.bonusXPText, m.xpFrame, 0f, -0.7f).localScale = Vector3.zero;
        for (int i = 0; i < 2; i++)
        {
            P(m.partyLevelText[i], m.xpFrame, -1.5f, 0.35f, 0.02f * i);
            P(m.xpGainText[i], m.xpGainDisplay, 0f, 0f, 0.02f * i);
            P(m.bonuxXPFade[i], m.bonusXPText, 0f, 0f, 0.02f * i);
            P(m.levelUpSkillText[i], m.levelUpSkillCenter, 0f, 0f, 0.02f * i);
            P(m.currencyGainText[i], m.currencyTextCentering, 0f, 0f, 0.02f * i);
            P(m.currencyGainTitle[i], m.currencyGainGroup, 0f, 0.5f, 0.02f * i);
            P(m.currencyGainIcon[i], m.currencyGainGroup, -1f, 0f, 0.02f * i);
            P(m.itemText[i], m.itemGainGroup, 0f, 0f, 0.02f * i);
            P(m.itemTextTitle[i], m.itemGainGroup, 0f, 0.5f, 0.02f * i);
            P(m.wavesClearedText[i], m.wavesClearedGroup, 0f, 0f, 0.02f * i);
        }
        P(m.levelUpSkillGroup, null, 0f, 1f, 0f).localScale = Vector3.zero;
        P(m.levelUpSkillCenter, m.levelUpSkillGroup, 0f, 0f);
        m.levelUpSkillTextBound = Rend(m.levelUpSkillText[0]);
        P(m.currencyGainGroup, null, 0f, 100f, -2.54f);
        P(m.currencyTextCentering, m.currencyGainGroup, 0f, 0f);
        m.currencyGainTextBounds = Rend(m.currencyGainText[0]);
        P(m.itemGainGroup, null, 0f, 100f, 0f);
        P(m.itemIcon, m.itemGainGroup, -1.5f, 0f);
        P(m.itemBorder, m.itemGainGroup, -1.5f, 0f, 0.02f);
        P(m.itemBackground, m.itemGainGroup, 0f, 0f, 0.05f);
        P(m.wavesClearedGroup, null, 0f, 100f, 0f);
        P(m.arenaTotalsGroup, null, 0f, 100f, 0f);
        m.arenaTotalTextBounds = new MeshRenderer[3];
        for (int k = 0; k < 3; k++)
        {
            P(m.arenaTotalsTextCentering[k], m.arenaTotalsGroup, 0f, -0.5f * k);
            P(m.arenaTotalsText[2 * k], m.arenaTotalsTextCentering[k], 0f, 0f);
            P(m.arenaTotalsText[2 * k + 1], m.arenaTotalsTextCentering[k], 0f, 0f, 0.02f);
            m.arenaTotalTextBounds[k] = Rend(m.arenaTotalsText[2 * k]);
        }
        b.Activate();
        return m;
    }
}
