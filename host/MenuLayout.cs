/*
 * Builds the main menu scene from the database's counts. The number of heroes, inventory slots,
 * merchant items and quest pins (the highest questPin plus one) size MainMenu's arrays on the
 * builder. Those sizes and the names of fields to leave unset are recorded before
 * Script<MainMenu>() returns the menu script. The rest wires renderers to their texts and sprites,
 * gives each panel a UISlider with a shown and a hidden position, and places buttons as boxes on
 * the layers the menu's masks test. Pieces not yet in use are parked far off screen. GameHost.Load
 * calls Build, then gathers the LayerMask and Camera fields of the returned script.
 */
using UnityEngine;
using static SceneBuilder;

/// <summary>
/// The "mainmenu" scene: where MainMenu's panels, buttons and icons sit, on which layers, and the
/// texts the scene holds. The camera is at z = -10 looking along +z (orthographic, size 5: x -8.9..8.9,
/// y -5..5 at 1920x1080); the interface lies in the plane z = 0 and the quest map at z = 4.454, where
/// MainMenu measures map taps (14.454 from the camera). A hidden panel (UISlider) sits off screen.
/// </summary>
public static class MenuLayout
{
    // One layer per LayerMask of MainMenu.
    public const int Buttons = 9, Items = 10, StatSelect = 11, StatWindow = 12, PartySwipe = 13, Cycle = 14, Merchant = 15, Quests = 16;
    /// <summary>
    /// Heights of the four hero slot rows, 1.3 apart. The own party's slots, the sub-menu slots,
    /// heroSlotPositions and the gear icons all use them, so these rows line up.
    /// </summary>
    static readonly float[] slotY = { 2.4f, 1.1f, -0.2f, -1.5f };

    /// <summary>
    /// Name and description for each stat, in statDefinitions order; there are 17 rows, matching
    /// the statDefinitions length set below.
    /// </summary>
    static readonly string[,] stats =
    {
        { "能量", "武器攻击的基础伤害." }, { "护甲", "减少受到的伤害." }, { "血量", "英雄的最大生命值." },
        { "偏转", "完全挡开一次攻击的几率." }, { "暴击", "造成暴击的几率." }, { "暴击能量", "暴击造成的额外伤害." },
        { "急速", "提高攻击速度." }, { "技能速度", "加快技能的冷却." }, { "恢复", "每秒恢复的生命值." },
        { "治疗", "提高造成的治疗量." }, { "倒带", "使用技能后不进入冷却的几率." }, { "吸血", "伤害的一部分转为生命." },
        { "移速", "提高移动速度." }, { "知识", "战斗获得更多经验." }, { "财富", "战斗获得更多金币." },
        { "技能能量", "提高技能的效果." }, { "冷却", "技能再次可用所需的秒数." },
    };

    public static MainMenu Build(SceneBuilder b)
    {
        Database db = GameObject.Find("DATABASE").GetComponent<Database>();
        // pins is the highest questPin over all maps plus one, so questPins has an entry for every
        // pin index, including indices that no map uses.
        int heroes = db.heroes.heroes.Length, bag = db.inventory.Length, shop = db.merchant.Length, pins = 0;
        foreach (ZoneData zone in db.zones.zones)
        {
            foreach (MapData map in zone.maps)
            {
                pins = Mathf.Max(pins, map.questPin + 1);
            }
        }
        // Count first, then field name, e.g. 32 then "UISliders"; the counts read from the
        // database size the hero, bag and shop arrays.
        Lengths(b, "MainMenu", 32, "UISliders", 2, "legendaryPriceText", 7, "questIcons", pins, "questPins", heroes, "heroSelectSprites",
            3, "currencyReadouts", 4, "portraitGreyout", 8, "conArrows", 2, "merchantArrows", 16, "descriptionIcons", 16, "statSlots",
            17, "statDefinitions", 4, "arrowRends", 4, "gearIcons", 4, "gearBorders", 4, "gearSpriteNames", heroes, "heroSprites",
            5, "chaserLightsRend", 4, "heroSlotPositions", bag, "inventoryIconsRed", bag, "inventoryIcons", bag, "inventoryBorders",
            bag, "inventorySpriteNames", 4, "subMenuLights", 2, "activeBlackout", 3, "activeSkillIcons", 20, "talentIcons",
            20, "talentBlackout", 1, "snapToLeft", 1, "snapToRight", 2, "underGlowSprites", 5, "mainButtonFlashers", 4, "partyDisplays",
            heroes, "portraits", 9, "audioClips", shop, "merchantIcons", shop, "merchantIconsRed", shop, "merchantBorders",
            shop, "merchantSpriteNames", 3, "readySprites", 2, "multiButtons");
        // These keys name fields of PartyDisplay and SpriteGroup, not of MainMenu: four portraits
        // per party display and three sprites per group.
        b.lengths["PartyDisplay.portraits"] = 4;
        b.lengths["SpriteGroup.sprites"] = 3;
        foreach (string f in new[] { "DB", "errorTextRenderer", "levelPlaqueTextBounds", "rewardPlaqueTextBounds", "enchantTextWidth",
            "priceEdges", "upgradePriceWidth", "skillPriceWidth", "descriptionTitleRend", "descriptionBodyRend", "draggedIconRend",
            "statSelectGlowRend", "upgradeParticle", "upgradeCrystal", "enchantLevelText" })
        {
            b.unset.Add("MainMenu." + f);
        }
        b.unset.Add("StatSlot.myTextRend");
        // Everything below works on the MainMenu this returns, after the lengths and unset names
        // above are on the builder.
        MainMenu m = b.Script<MainMenu>();

        m.cameraLens.transform.position = new Vector3(0f, 0f, -10f);
        m.cameraLens.orthographicSize = 5f;
        // Each mask holds one layer, so a box's layer alone decides which of the menu's raycasts
        // can hit it.
        m.layerMask = SceneBuilder.Mask(Buttons);
        m.itemMask = SceneBuilder.Mask(Items);
        m.statSelectMask = SceneBuilder.Mask(StatSelect);
        m.statWindowMask = SceneBuilder.Mask(StatWindow);
        m.partySwipeMask = SceneBuilder.Mask(PartySwipe);
        m.cycleMask = SceneBuilder.Mask(Cycle);
        m.merchantMask = SceneBuilder.Mask(Merchant);
        m.questMask = SceneBuilder.Mask(Quests);

        // Texts measured by their renderers share the text's object.
        m.errorTextRenderer = Rend(m.errorText);
        m.levelPlaqueTextBounds = Rend(m.levelPlaqueText);
        m.rewardPlaqueTextBounds = Rend(m.rewardPlaqueText);
        m.enchantTextWidth = Rend(m.upgradeTitle);
        m.priceEdges = Rend(m.priceDisplayText);
        m.upgradePriceWidth = Rend(m.upgradePrice);
        m.skillPriceWidth = Rend(m.skillPriceText);
        m.descriptionTitleRend = Rend(m.descriptionTitle);
        m.descriptionBodyRend = Rend(m.descriptionBody);
        m.draggedIconRend = Own<SpriteRenderer>(m.draggedIcon);
        m.statSelectGlowRend = Own<SpriteRenderer>(m.statSelectGlow);
        // The builder's object for chaserLightsRend[0] is destroyed, and slot 0 takes the renderer
        // on chaserLights, the glow parked off screen below; slots 1 to 4 go to the gear icons.
        Object.Destroy(m.chaserLightsRend[0].gameObject);
        m.chaserLightsRend[0] = Own<SpriteRenderer>(m.chaserLights);
        m.upgradeParticle = Own<ParticleSystem>(m.upgradeParticleTran);
        m.upgradeCrystal = Own<SpriteRenderer>(m.upgradeCrystalTran);
        m.enchantLevelText = Own<TextMesh>(m.enchantLevel);

        // Main screen: multiplayer, exit, battle and equip buttons, currencies, own party, the spare slider 31.
        UISlider[] s = m.UISliders;
        // Arguments are shown x and y, hidden x and y, and whether the slider starts shown: the
        // multiplayer button sits at (7.4, 3.1) and hides at y = 8, above the top edge at 5.
        Slider(s[0], 7.4f, 3.1f, 7.4f, 8f, true);
        // Renamed, so the host's tap and show call it buttonMulti.
        SceneBuilder.Box(P(m.multiButton, s[0], 0f, 0f).gameObject, Buttons, 1.8f, 0.8f).name = "buttonMulti";
        // Flasher indices: 0 exit, 1 skill, 2 back to main, 3 battle, 4 multiplayer.
        P(m.mainButtonFlashers[4], m.multiButton, 0f, 0f, -0.05f);
        Slider(s[1], -7.6f, 4.4f, -7.6f, 8f, true);
        P(m.mainButtonFlashers[0], b.Box("buttonExit", s[1].transform, 0f, 0f, Buttons, 1.4f, 0.7f), 0f, 0f, -0.05f);
        Slider(s[2], 6.6f, -4.1f, 6.6f, -8f, true);
        P(m.mainButtonFlashers[3], b.Box("buttonBattle", s[2].transform, 0f, 0f, Buttons, 1.8f, 0.8f), 0f, 0f, -0.05f);
        Slider(s[3], 3.4f, -4.1f, 3.4f, -8f, true);
        P(m.mainButtonFlashers[1], b.Box("buttonSkill", s[3].transform, 0f, 0f, Buttons, 1.8f, 0.8f), 0f, 0f, -0.05f);
        Slider(s[11], 5.6f, 4.4f, 5.6f, 8f, true);
        for (int i = 0; i < 3; i++)
        {
            // Three readouts, 1.6 apart at offsets -1.6, 0 and 1.6 from the slider.
            P(m.currencyReadouts[i], s[11], -1.6f + 1.6f * i, 0f);
        }
        // Nothing is placed on slider 31; this only sets its show and hide points.
        Slider(s[31], 0f, -4.1f, 0f, -8f, true);
        Slider(s[26], 3.6f, 2.4f, 3.6f, 8f, false);
        P(m.noticeText, s[26], 0f, 0f);
        P(m.notice, s[26], 0f, 0f);
        P(m.pingDisplay, s[26], 0f, -0.6f);
        for (int p = 0; p < 4; p++)
        {
            MainMenu.PartyDisplay d = m.partyDisplays[p];
            UISlider panel = s[27 + p];
            // Panel 27 is the player's own and starts shown; panels 28 to 30 start hidden at x =
            // 20, past the right edge.
            if (p == 0)
            {
                // The own party: the hero slots with their portraits, tapped to open the party.
                Slider(panel, 0f, 0f, -20f, 0f, true);
                for (int k = 0; k < 4; k++)
                {
                    P(d.portraits[k], b.Box("heroslot" + (k + 1), panel.transform, -7.6f, slotY[k], Buttons, 1.2f, 1.2f), 0f, 0f, -0.05f);
                }
                P(d.playerName, panel, -7.3f, 3.65f);
                P(d.playerLevel, panel, -7.3f, 3.35f);
                P(d.readyMark, panel, -8.3f, 3.5f);
                continue;
            }
            Slider(panel, 0f, 0f, 20f, 0f, false);
            // The other parties stack 1.3 apart, party 1 at y 2.2, 2 at 0.9 and 3 at -0.4, with
            // portraits 0.8 apart from x 5.2 to 7.6.
            float y = 2.2f - 1.3f * (p - 1);
            for (int k = 0; k < 4; k++)
            {
                P(d.portraits[k], panel, 5.2f + 0.8f * k, y);
            }
            P(d.playerName, panel, 5.2f, y + 0.55f);
            P(d.playerLevel, panel, 6.8f, y + 0.55f);
            P(d.readyMark, panel, 4.5f, y);
        }
        for (int k = 0; k < 4; k++)
        {
            P(m.heroSlotPositions[k], null, -7.6f, slotY[k], -0.2f);
        }
        P(m.snapToLeft[0], null, -8f, 0f);
        P(m.snapToRight[0], null, 8f, 0f);

        // Sub-menus: the hero slots again with the way back, the tabs, the panels.
        Slider(s[12], 0f, 0f, -20f, 0f, false);
        for (int k = 0; k < 4; k++)
        {
            // These boxes share names with the own party's slots; when both sets are on screen,
            // the host labels whichever it finds second as heroslot1#2 and so on.
            b.Box("heroslot" + (k + 1), s[12].transform, -7.6f, slotY[k], Buttons, 1.2f, 1.2f);
        }
        P(m.mainButtonFlashers[2], b.Box("backToMain", s[12].transform, -7.6f, -3.7f, Buttons, 1.4f, 0.7f), 0f, 0f, -0.05f);
        Slider(s[8], 0f, 4.4f, 0f, 8f, false);
        string[] tabs = { "equipbutton", "talentsbutton", "shopbutton", "enchantbutton" };
        for (int k = 0; k < 4; k++)
        {
            // Tabs 2 apart, from x -4.6 to 1.4; their lights start off.
            P(m.subMenuLights[k], b.Box(tabs[k], s[8].transform, -4.6f + 2f * k, 0f, Buttons, 1.8f, 0.7f), 0f, 0f, -0.05f).enabled = false;
        }
        Slider(s[4], 0f, 3.3f, 0f, 12f, false);
        // Slider copies the show point into showPosition2, so this line must come after it; it
        // sets the second show point one unit to the right.
        s[4].showPosition2 = new Vector3(1f, 3.3f, 0f);
        P(m.descriptionTitle, s[4], 0f, 0f);
        P(m.enchantLevel, s[4], 2f, 0f);
        P(m.heroClassDisplay, s[4], 0f, -0.3f);
        P(m.descriptionBody, s[4], 0f, -0.6f);
        P(m.trinketDetailsField, s[4], 0f, -0.6f);
        P(m.cooldownDisplay, s[4], 6f, 0f);
        for (int i = 0; i < m.descriptionIcons.Length; i++)
        {
            // Sixteen icons 0.45 apart, from x 0.25 to 7.0, all hidden at first.
            P(m.descriptionIcons[i], s[4], 0.25f + 0.45f * i, -3.1f).enabled = false;
        }

        // Stats: 16 rows 0.51 apart on the stat slider, ten of them inside the panel.
        Slider(s[5], -4.6f, 0f, -4.6f, -12f, false);
        P(m.statSlider, s[5], 0f, 0f);
        P(m.statPanelTop, s[5], 1.6f, 3.05f);
        P(m.statPanelBottom, s[5], 1.6f, -1.65f);
        // The window spans y -2.0 to 3.4. Rows sit at 3 - 0.51 i, so row 9 is at -1.59 inside it
        // and row 10 at -2.1 just below it, which leaves ten rows inside.
        b.Box("statWindow", s[5].transform, 1.6f, 0.7f, StatWindow, 3.4f, 5.4f);
        for (int i = 0; i < m.statSlots.Length; i++)
        {
            MainMenu.StatSlot slot = m.statSlots[i];
            slot.myTextRend = Rend(slot.myText);
            // Each row is 0.48 tall on a 0.51 step, so neighbouring rows never overlap. All
            // sixteen are renamed "statSlots", so the host taps them as statSlots, statSlots#2 and
            // so on.
            Transform row = SceneBuilder.Box(P(slot.myTransform, m.statSlider, 1.6f, 3f - 0.51f * i).gameObject, StatSelect, 3.2f, 0.48f).transform;
            row.name = "statSlots";
            P(slot.myIcon, row, -1.3f, 0f, -0.05f).enabled = false;
            P(slot.myText, row, -0.9f, 0.1f, -0.05f);
            P(slot.myLine, row, 0f, -0.25f, -0.05f).enabled = false;
            P(slot.underGlow, row, 0f, 0f, 0.05f).enabled = false;
        }
        for (int i = 0; i < m.statDefinitions.Length; i++)
        {
            // The loop runs to statDefinitions.Length, so a length above the table's 17 rows would
            // throw IndexOutOfRangeException.
            m.statDefinitions[i].name = stats[i, 0];
            m.statDefinitions[i].description = stats[i, 1];
        }
        P(m.heroName, s[5], 1.6f, -2.2f);
        Transform stage = b.New("heroStage", s[5].transform, 1.6f, -3.4f).transform;
        foreach (Transform hero in m.heroSprites)
        {
            // Every hero sprite waits 20 units above the stage.
            P(hero, stage, 0f, 20f);
            SpriteGroup group = (SpriteGroup)b.Add(hero.gameObject, typeof(SpriteGroup), "heroSprites/");
            group.weaponSprites = new[] { 1 };
            group.handleSprites = new[] { 2 };
        }

        // Gear beside the hero slots, the bag below the description.
        Slider(s[6], -5.8f, 0f, -20f, 0f, false);
        for (int k = 0; k < 4; k++)
        {
            // Gear icons sit on the Items layer beside the hero slots; each carries a chaser light
            // (slots 1 to 4) and an arrow 0.7 to its right, both off at first.
            GameObject icon = SceneBuilder.Box(P(m.gearIcons[k], s[6], 0f, slotY[k]).gameObject, Items, 1.1f, 1.1f);
            P(m.gearBorders[k], icon.transform, 0f, 0f, -0.05f);
            P(m.chaserLightsRend[k + 1], icon.transform, 0f, 0f, 0.05f).enabled = false;
            P(m.arrowRends[k], icon.transform, 0.7f, 0f, -0.05f).enabled = false;
        }
        Slider(s[7], 0.4f, -1.3f, 0.4f, -12f, false);
        for (int i = 0; i < bag; i++)
        {
            // Eight per row, one unit apart, using integer division: item 9 sits at (1.5, -1) from
            // the slider.
            GameObject icon = SceneBuilder.Box(P(m.inventoryIcons[i], s[7], 0.5f + i % 8, -(i / 8)).gameObject, Items, 0.9f, 0.9f);
            P(m.inventoryIconsRed[i], icon.transform, 0f, 0f, -0.05f);
            P(m.inventoryBorders[i], icon.transform, 0f, 0f, -0.05f);
        }

        // Merchant (its sell area behind the icons), enchanting, talents, the prices and learn buttons.
        Slider(s[9], -5.6f, 0f, -20f, 0f, false);
        // rows is the item count divided by four, rounded up: 10 items give 3 rows. The area is
        // centred at 3.1 - 0.5 rows and is rows + 0.4 tall, so its top is always 3.3 and its
        // bottom 2.9 - rows. That covers icon rows placed from 2.6 downwards, one unit apart.
        int rows = (shop + 3) / 4;
        Transform area = b.Box("merchant", s[9].transform, 2f, 3.1f - 0.5f * rows, Merchant, 4.4f, rows + 0.4f);
        P(m.merchantGlow, area.transform, 0f, 0f, -0.1f).enabled = false;
        for (int i = 0; i < shop; i++)
        {
            GameObject icon = SceneBuilder.Box(P(m.merchantIcons[i], s[9], 0.5f + i % 4, 2.6f - i / 4).gameObject, Items, 0.9f, 0.9f);
            P(m.merchantIconsRed[i], icon.transform, 0f, 0f, -0.05f);
            P(m.merchantBorders[i], icon.transform, 0f, 0f, -0.05f);
        }
        P(m.merchantArrows[0], s[9], 4.6f, -1.6f).enabled = false;
        P(m.merchantArrows[1], s[9], 4.6f, -1f).enabled = false;
        // The gold, crystal and skill readouts share one spot at (4, 3.6), each on its own slider
        // that hides at y = 8.
        Slider(s[10], 4f, 3.6f, 4f, 8f, false);
        P(m.goldReadout, s[10], 0f, 0f);
        Slider(s[14], 4f, 3.6f, 4f, 8f, false);
        P(m.crystalReadout, s[14], 0f, 0f);
        Slider(s[15], 4f, 3.6f, 4f, 8f, false);
        P(m.skillReadout, s[15], 0f, 0f);
        Slider(s[13], 0.4f, 3.3f, 0.4f, 12f, false);
        P(m.enchantTitleScale, s[13], 0f, 0f);
        P(m.upgradeTitle, m.enchantTitleScale, 0f, 0f);
        P(m.upgradePrice, s[13], 2.9f, -1f);
        P(m.upgradeCrystalTran, s[13], 2.3f, -1f);
        m.upgradeCrystal.enabled = false;
        P(m.upgradeButtonFlash, SceneBuilder.Box(P(m.upgradeButton, s[13], 2.9f, -1.8f).gameObject, Buttons, 1.8f, 0.7f).transform, 0f, 0f, -0.05f);
        m.upgradeButton.enabled = false;
        P(m.notEnoughCrystals, s[13], 2.9f, -2.4f).enabled = false;
        Slider(s[16], -5.8f, 0f, -20f, 0f, false);
        for (int j = 0; j < 3; j++)
        {
            SceneBuilder.Box(P(m.activeSkillIcons[j], s[16], 0.6f + 1.2f * j, 2.4f).gameObject, Items, 1f, 1f);
        }
        // Blackouts cover the second and third active skill icons only.
        P(m.activeBlackout[0], m.activeSkillIcons[1], 0f, 0f, -0.05f);
        P(m.activeBlackout[1], m.activeSkillIcons[2], 0f, 0f, -0.05f);
        for (int i = 0; i < 20; i++)
        {
            // Talents form a grid of five columns and four rows, 1.2 apart: talent 7 sits at (3.0,
            // -0.2).
            GameObject icon = SceneBuilder.Box(P(m.talentIcons[i], s[16], 0.6f + 1.2f * (i % 5), 1f - 1.2f * (i / 5)).gameObject, Items, 1f, 1f);
            P(m.talentBlackout[i], icon.transform, 0f, 0f, -0.05f);
        }
        Slider(s[17], 0f, 0f, 0f, -12f, false);
        // The learn, unlearn, party and price sliders share spots around (5.6, -0.3) and (3.6,
        // -0.3). Hidden ones wait at y = -12, below the screen, where the host's on-screen filter
        // drops them.
        Slider(s[18], 5.6f, -0.3f, 5.6f, -12f, false);
        P(m.learnActiveFlash, b.Box("learnactive", s[18].transform, 0f, 0f, Buttons, 1.8f, 0.7f), 0f, 0f, -0.05f);
        Slider(s[19], 3.6f, -0.3f, 3.6f, -12f, false);
        P(m.skillPriceRoot, s[19], 0f, 0f);
        P(m.skillPriceText, m.skillPriceRoot, 0f, 0f);
        Slider(s[20], 5.6f, -0.3f, 5.6f, -12f, false);
        P(m.learnTalentFlash, b.Box("learnPassive", s[20].transform, 0f, 0f, Buttons, 1.8f, 0.7f), 0f, 0f, -0.05f);
        Slider(s[21], 5.6f, -0.3f, 5.6f, -12f, false);
        P(m.unlearnTalentFlash, b.Box("unlearnPassive", s[21].transform, 0f, 0f, Buttons, 1.8f, 0.7f), 0f, 0f, -0.05f);
        Slider(m.priceDisplay, 3.6f, -0.3f, 3.6f, -12f, false);
        P(m.priceCenterPoint, m.priceDisplay, 0f, 0f);
        P(m.priceDisplayText, m.priceCenterPoint, 0f, 0f);
        Slider(m.legendaryPriceDisplay, 3.6f, -0.8f, 3.6f, -12f, false);
        P(m.legendaryPriceText[0], m.legendaryPriceDisplay, -0.8f, 0f);
        P(m.legendaryPriceText[1], m.legendaryPriceDisplay, 0.8f, 0f);

        // Party select: the hero strip (2.3 apart), its swipe area and arrows; fill, remove, hire.
        Slider(s[22], 0f, -1.6f, 0f, -12f, false);
        P(m.partySlider, s[22], 0f, 0f);
        for (int h = 0; h < heroes; h++)
        {
            P(m.heroSelectSprites[h], m.partySlider, 2.3f * h, 0f);
        }
        b.Box("partySwipe", s[22].transform, 0f, 0f, PartySwipe, 10f, 2.2f);
        // The swipe area is 10 units wide; the cycle arrows sit just past its ends, from 5.0 to
        // 6.0 on either side.
        b.Box("CycleLeft", s[22].transform, -5.5f, 0f, Cycle, 1f, 1f);
        b.Box("CycleRight", s[22].transform, 5.5f, 0f, Cycle, 1f, 1f);
        P(m.goldReadout2, s[22], 0f, -1.6f);
        string[] party = { "selectButton", "removeButton", "hireButton" };
        for (int k = 0; k < 3; k++)
        {
            Slider(s[23 + k], 5.6f, -0.3f, 5.6f, -12f, false);
            b.Box(party[k], s[23 + k].transform, 0f, 0f, Buttons, 1.8f, 0.7f);
        }

        // The quest map (parked at y = -100 until opened) and its plaque.
        P(m.mapGroup, null, 0f, -100f);
        P(m.mapSlider, m.mapGroup, 0f, 0f, 4.454f);
        float minX = 0f, maxX = 0f, minY = 0f, maxY = 0f;
        for (int k = 0; k < pins; k++)
        {
            // A pin starts on a bottom row at y = -5, in eleven columns 2.4 apart. The first map
            // whose questPin is k moves it to its zone's column (4.8 apart) and its map's row (2.5
            // apart from y = 3): zone 1, map 2 gives (-7.2, -2). The at.y == -5 test keeps later
            // maps from moving it again, since 3 - 2.5 i is never -5.
            Vector2 at = new Vector2(-12f + 2.4f * (k % 11), -5f);
            for (int z = 0; z < db.zones.zones.Length; z++)
            {
                for (int i = 0; i < db.zones.zones[z].maps.Length; i++)
                {
                    if (db.zones.zones[z].maps[i].questPin == k && at.y == -5f)
                    {
                        at = new Vector2(-12f + 4.8f * (z % 6), 3f - 2.5f * i);
                    }
                }
            }
            // The extents start at 0, so the origin always lies inside them.
            minX = Mathf.Min(minX, at.x);
            maxX = Mathf.Max(maxX, at.x);
            minY = Mathf.Min(minY, at.y);
            maxY = Mathf.Max(maxY, at.y);
            Transform graphic = b.New("pinGraphic", P(m.questPins[k], m.mapSlider, at.x, at.y).transform).transform;
            b.Box("pin" + k, graphic, 0f, 0f, Quests, 1.2f, 1.2f);
        }
        // The extents are negated: with pins from x -12 to 7.2 and y -5 to 3, the top bound sits
        // at (-7.2, 5) and the bottom bound at (12, -3). Moving mapSlider to a bound brings the
        // matching corner of the extents, (maxX, minY) or (minX, maxY), to the group's origin.
        P(m.mapTopBounds, m.mapGroup, -maxX, -minY, 4.454f);
        P(m.mapBottomBounds, m.mapGroup, -minX, -maxY, 4.454f);
        // Starts off and fully transparent; 20 by 12 covers the 17.8 by 10 view.
        P(m.mapFader, null, 0f, 0f, -2.5f).enabled = false;
        m.mapFader.transform.localScale = new Vector3(20f, 12f, 1f);
        m.mapFader.material.color = new Color(0f, 0f, 0f, 0f);
        P(m.plaqueRoot, m.mapGroup, 0f, 0f);
        P(m.rewardPlaqueTextTop, m.plaqueRoot, 0.5f, 1.9f, -0.5f);
        P(m.rewardPlaqueText, m.plaqueRoot, 0.5f, 1.6f, -0.5f);
        P(m.rewardPlaqueEdge, m.plaqueRoot, 2f, 1.6f, -0.5f);
        P(m.levelPlaqueText, m.plaqueRoot, 0.5f, 1.2f, -0.5f);
        P(m.levelPlaqueEdge, m.plaqueRoot, 2f, 1.2f, -0.5f);

        // Loose pieces: parked glows and the dragged icon, the error box, the black fader.
        P(m.draggedIcon, null, -100f, 0f, -5f);
        P(m.itemSelectGlow, null, -100f, 0f, -0.3f);
        P(m.statSelectGlow, null, -100f, 0f, -0.3f);
        P(m.chaserLights, null, -100f, 0f, -0.2f);
        foreach (Renderer r in m.chaserLightsRend)
        {
            r.enabled = false;
        }
        foreach (SpriteRenderer r in m.mainButtonFlashers)
        {
            r.color = new Color(1f, 1f, 1f, 0f);
        }
        foreach (SpriteRenderer r in m.conArrows)
        {
            r.enabled = false;
        }
        foreach (SpriteRenderer r in m.portraitGreyout)
        {
            r.enabled = false;
        }
        P(m.errorBackground, null, 0f, 0.5f, -1f).enabled = false;
        P(m.errorText, null, -2f, 0.8f, -1.1f);
        m.errorTextRenderer.enabled = false;
        // Starts opaque black at z = -3, covering the menu.
        P(m.fader, null, 0f, 0f, -3f);
        m.fader.transform.localScale = new Vector3(20f, 12f, 1f);
        m.fader.material.color = new Color(0f, 0f, 0f, 1f);
        b.Activate();
        return m;
    }

    /// <summary>
    /// Reads pairs as count then field name: (32, "UISliders") sets "MainMenu.UISliders" to 32. The
    /// (int) cast unboxes, so each count must be an int, and an odd number of items runs past the
    /// end of pairs.
    /// </summary>
    static void Lengths(SceneBuilder b, string type, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2)
        {
            b.lengths[type + "." + pairs[i + 1]] = (int)pairs[i];
        }
    }

    static void Slider(UISlider s, float x, float y, float hideX, float hideY, bool shown)
    {
        // Both show points get the same position, and the transform starts at the show or hide
        // point, as the flag says.
        s.showPosition = s.showPosition2 = new Vector3(x, y, 0f);
        s.hidePosition = new Vector3(hideX, hideY, 0f);
        s.show = shown;
        s.transform.position = shown ? s.showPosition : s.hidePosition;
    }
}
