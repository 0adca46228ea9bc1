/*
 * Drives the main menu through GameHost text commands (tap, drag, swipe, key, wait, show, type,
 * pause) and checks the effects on the DATABASE object and the MainMenu component. The later tests
 * call MainMenu's private pricing, drop-check, party and frame methods directly. The constructor
 * gives each test a new host on a fresh save folder and flushes the startup output; Dispose resets
 * Player and deletes the folder. Get, Set and Call look members up by name at run time, so a
 * renamed member fails there rather than at build time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The menu's jobs through MainMenu as host/ builds it, then the rules they rest on.
public class MenuTests : IDisposable
{
    /// <summary>
    /// Both public and non-public instance members are needed, because the fields and methods
    /// reached here are not all public.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    readonly string save = Path.Combine(Path.GetTempPath(), "menu-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// This field is not readonly because the tutorial test replaces it with a new host on the same
    /// folder to simulate a restart.
    /// </summary>
    GameHost host;

    public MenuTests()
    {
        host = new GameHost(save, 1);
        // Flush discards the startup output, so each later Do returns only the text of its own
        // commands.
        host.Flush();
    }

    public void Dispose()
    {
        Player.Reset();
        if (Directory.Exists(save))
        {
            Directory.Delete(save, true);
        }
    }

    static Database DB => GameObject.Find("DATABASE").GetComponent<Database>();
    /// <summary>
    /// The lookup runs again on every access, so M follows Reload to the MainMenu of the newly
    /// loaded scene.
    /// </summary>
    static MainMenu M => GameObject.Find("MainMenu").GetComponent<MainMenu>();
    static object Get(string field) => typeof(MainMenu).GetField(field, Any).GetValue(M);
    static void Set(string field, object value) => typeof(MainMenu).GetField(field, Any).SetValue(M, value);
    /// <summary>
    /// Invoke needs arguments boxed as the declared parameter types, hence the (int) casts on enum
    /// values below; results come back boxed.
    /// </summary>
    static object Call(string method, params object[] args) => typeof(MainMenu).GetMethod(method, Any).Invoke(M, args);
    /// <summary>
    /// Runs the commands in order and joins their outputs, so one assertion can search the text of
    /// a whole sequence.
    /// </summary>
    string Do(params string[] commands) => string.Concat(commands.Select(c => host.Do(c)));
    static HeroData Hero(heroID h) => DB.heroes.heroes[(int)h];

    // Builds the menu again with the DATABASE as the test left it (as coming back from a battle).
    string Reload()
    {
        SceneManager.LoadScene("mainmenu");
        // The returned text includes any scene lines the load produced.
        return Do("wait 2");
    }

    // A touch where no button is (the centre of the screen).
    string TapAway() => Do("swipe 960 540 960 540", "wait 0.5");

    static TutorialDialog Dialog => (TutorialDialog)Get("tutorialDialog");

    [Fact]
    public void OpeningTheMenuSavesShowsCurrenciesPinsQuestsAndStocksTheMerchant()
    {
        // The save file exists before any command has run, so opening the menu writes it.
        Assert.True(File.Exists(Path.Combine(save, "Slot0")));
        string shown = Do("show");
        Assert.Contains("currencyReadouts: " + DB.gold, shown);
        Assert.Contains("currencyReadouts#2: " + DB.crystals, shown);
        Assert.Contains("currencyReadouts#3: " + DB.skillPoints, shown);
        // Pins with zone -1 are unused and must be hidden. Each used pin must be the pin its
        // quest's map names, and it must show that quest's level.
        QuestPin[] pinned = M.questPins.Where(p => p.zone != -1).ToArray();
        Assert.NotEmpty(pinned);
        foreach (QuestPin p in M.questPins)
        {
            Assert.Equal(p.zone != -1, p.gameObject.activeSelf);
        }
        foreach (QuestPin p in pinned)
        {
            QuestData q = DB.zones.zones[p.zone].generatedQuests[p.quest];
            Assert.Same(p, M.questPins[DB.zones.zones[p.zone].maps[q.map].questPin]);
            Assert.Equal(q.level.ToString(), p.levelText.text);
        }
        Assert.Contains(DB.merchant, i => i.id != itemID.empty);
    }

    [Fact]
    public void EquipSwapsABagItemIntoAPermittedGearSlotOnly()
    {
        HeroData cedric = Hero(heroID.Cedric);
        DB.inventory[0].id = itemID.sword2;
        DB.inventory[1].id = itemID.leather1;
        Do("tap buttonSkill", "wait 1", "tap heroslot2", "wait 1", "tap inventoryIcons", "wait 1");
        // the preview arrows: the sword beats Cedric's (slot 2) and Mint (slot 1) cannot use it
        Assert.True(M.conArrows[2].enabled);
        Assert.True(M.portraitGreyout[0].enabled);
        // A #n suffix names the n-th object of that name, counting from 1 (as merchantIcons# + (k
        // + 1) shows), so #2 is the leather in bag slot 1. Dropped on the weapon slot, it is
        // refused and nothing moves.
        Do("drag inventoryIcons#2 gearIcons", "wait 1");
        Assert.Equal(itemID.leather1, DB.inventory[1].id);
        Assert.Equal(itemID.sword1, cedric.equipment[0].id);
        // held over the weapon slot: only that slot lights up, and the stat panel previews the swap
        Vector2 from = M.cameraLens.WorldToScreenPoint(M.inventoryIcons[0].transform.position);
        Vector2 to = M.cameraLens.WorldToScreenPoint(M.gearIcons[0].transform.position);
        // The touch is held and moved over eleven frames from bag slot 0 to the weapon slot, so
        // the menu sees a drag in progress. The checks run before release.
        for (int i = 0; i <= 10; i++)
        {
            Input.SetTouches(new Touch(0, from + (to - from) * (i / 10f)));
            Player.Step(GameHost.frameTime);
        }
        Assert.Equal(new[] { true, false, false, false }, M.arrowRends.Select(r => r.enabled));
        Assert.Contains(M.statSlots, s => s.whichStat == 0 && s.underGlowActive);
        Input.SetTouches();
        // Releasing the held touch dropped the sword on the weapon slot, swapping sword1 into the
        // bag. This drag then equips the leather from bag slot 1 and leaves that slot empty.
        Do("wait 1", "drag inventoryIcons#2 gearIcons#2", "wait 1");
        Assert.Equal(itemID.sword2, cedric.equipment[0].id);
        Assert.Equal(itemID.sword1, DB.inventory[0].id);
        Assert.Equal(itemID.leather1, cedric.equipment[1].id);
        Assert.Equal(itemID.empty, DB.inventory[1].id);
        // A round trip out to bag slot 2 and back leaves the leather equipped. The hero's sprite
        // group shows the new weapon at index 1, and the armor readout equals the rounded compiled
        // armor.
        Do("drag gearIcons#2 inventoryIcons#3", "wait 1", "drag inventoryIcons#3 gearIcons#2", "wait 1");
        Assert.Equal(itemID.leather1, cedric.equipment[1].id);
        Assert.Equal(itemID.empty, DB.inventory[2].id);
        Assert.Equal("Weapons/sword2", M.heroSprites[(int)heroID.Cedric].GetComponent<SpriteGroup>().sprites[1].sprite.name);
        string armor = Mathf.Round(DB.compileStats(heroID.Cedric).armor).ToString();
        Assert.Contains(M.statSlots, s => s.whichStat == 1 && s.myText.text == armor);
        // a quick drag in the half second after a tab's tap still drops the item it lifted
        Do("tap shopbutton");
        from = M.cameraLens.WorldToScreenPoint(M.inventoryIcons[0].transform.position);
        to = M.cameraLens.WorldToScreenPoint(M.inventoryIcons[3].transform.position);
        // Only five frames pass between press and release, and sword1 moves from bag slot 0 to
        // slot 3.
        for (int i = 0; i <= 4; i++)
        {
            Input.SetTouches(new Touch(0, from + (to - from) * (i / 4f)));
            Player.Step(GameHost.frameTime);
        }
        Input.SetTouches();
        Do("wait 1");
        Assert.Equal(itemID.sword1, DB.inventory[3].id);
    }

    [Fact]
    public void MerchantSellsBuysWhenAffordableAndOpensTheLegendaryBox()
    {
        Do("tap buttonSkill", "wait 1", "tap shopbutton", "wait 1");
        // box and k are 0-based merchant indices, while icon names count from 1, hence k + 1.
        int box = Array.FindIndex(DB.merchant, i => i.id == itemID.legendaryBox);
        int k = Array.FindIndex(DB.merchant, i => i.id != itemID.empty && i.id != itemID.legendaryBox);
        itemID bought = DB.merchant[k].id;
        // This is the purchase price of a rank-0 item (last argument false). With one gold short,
        // the drag must leave both the merchant and the bag unchanged.
        int price = (int)Call("calculatePrice", (int)bought, 0, false);
        DB.gold = price - 1;
        Do("drag merchantIcons#" + (k + 1) + " inventoryIcons", "wait 1");
        Assert.Equal(bought, DB.merchant[k].id);
        Assert.Equal(itemID.empty, DB.inventory[0].id);
        DB.gold = 1000;
        Do("drag merchantIcons#" + (k + 1) + " inventoryIcons", "wait 1");
        Assert.Equal(bought, DB.inventory[0].id);
        Assert.Equal(1000 - price, DB.gold);
        // an item bought this visit sells back for what it cost; any other for its resale value
        Do("drag inventoryIcons merchant", "wait 1");
        Assert.Equal(itemID.empty, DB.inventory[0].id);
        Assert.Equal(1000, DB.gold);

        // Each currency is set to exactly the box price, with one crystal extra, so reading 0, 1,
        // 0 afterwards proves all three were charged.
        DB.gold = DB.items.legendaryGoldPrice;
        DB.crystals = DB.items.legendaryCrystalPrice + 1;
        DB.skillPoints = DB.items.legendarySkillPrice;
        Do("drag merchantIcons#" + (box + 1) + " inventoryIcons", "wait 1");
        // orb7 only supplies the tier to compare against; the opened box may yield any item of
        // that tier.
        Assert.Equal(DB.items.items[(int)itemID.orb7].tier, DB.items.items[(int)DB.inventory[0].id].tier);
        Assert.Equal(new[] { 0, 1, 0 }, new[] { DB.gold, DB.crystals, DB.skillPoints });
        // the legendary item takes no price from the item sold out of its slot
        itemID legendary = DB.inventory[0].id;
        // This is the legendary's resale price (last argument true). Gold was 0, so gold
        // afterwards equals the sale. The slot it lands in records the sale as its returnPrice,
        // while the item bought earlier keeps -1.
        int sale = (int)Call("calculatePrice", (int)legendary, 0, true);
        Do("drag inventoryIcons merchant", "wait 1");
        Assert.Equal(sale, DB.gold);
        Assert.Contains(DB.merchant, i => i.id == bought && i.returnPrice == -1);
        Assert.Contains(DB.merchant, i => i.id == legendary && i.returnPrice == sale);
    }

    [Fact]
    public void EnchantUpgradesForCrystalsAndStaysOffWhenShort()
    {
        DB.inventory[0].id = itemID.sword2;
        // This is the cost from rank 0 for sword2. Two spare crystals should remain after one
        // upgrade.
        int cost = (int)Call("calculateUpgradePrice", (int)itemID.sword2, 0);
        DB.crystals = cost + 2;
        Do("tap buttonSkill", "wait 1", "tap enchantbutton", "wait 1", "tap inventoryIcons", "wait 1");
        Assert.Contains("upgradePrice: " + cost, Do("show"));
        Do("tap upgradeButton", "wait 1");
        Assert.Equal(1, DB.inventory[0].rank);
        Assert.Equal(2, DB.crystals);
        DB.crystals = 0;
        // With no crystals, gear slot 0 shows a disabled upgrade button. Tapping it anyway changes
        // neither Mint's weapon rank nor the crystals.
        Do("tap gearIcons", "wait 1");
        Assert.False(M.upgradeButton.enabled);
        Do("tap upgradeButton", "wait 1");
        Assert.Equal(0, Hero(heroID.Mint).equipment[0].rank);
        Assert.Equal(0, DB.crystals);
        // Escape goes back to the main menu, not out to the title
        Assert.DoesNotContain("scene:", Do("key Escape", "wait 2"));
        Assert.Equal("main", Get("menuState"));
    }

    [Fact]
    public void TalentsLearnTheNextActiveAndLearnAndUnlearnAPassive()
    {
        HeroData mint = Hero(heroID.Mint);
        DB.skillPoints = 10;
        DB.gold = 500;
        // Learning the second active skill moves Mint's talentPoints to 1 at skillPrices[0], the
        // price for 0 points. Learning the passive then costs skillPrices[1].
        Do("tap buttonSkill", "wait 1", "tap talentsbutton", "wait 1", "tap activeSkillIcons#2", "wait 1", "tap learnactive", "wait 1");
        Assert.Equal(1, mint.talentPoints);
        Assert.Equal(10 - DB.heroes.skillPrices[0], DB.skillPoints);
        Do("tap talentIcons", "wait 1", "tap learnPassive", "wait 1");
        Assert.True(mint.talents[0].active);
        Assert.Equal(10 - DB.heroes.skillPrices[0] - DB.heroes.skillPrices[1], DB.skillPoints);
        // Unlearning refunds the passive's skill points, keeps the active's point, and charges
        // talentRefundPrice in gold.
        Do("tap talentIcons", "wait 1", "tap unlearnPassive", "wait 1");
        Assert.False(mint.talents[0].active);
        Assert.Equal(1, mint.talentPoints);
        Assert.Equal(10 - DB.heroes.skillPrices[0], DB.skillPoints);
        Assert.Equal(500 - DB.talentRefundPrice, DB.gold);
    }

    [Fact]
    public void PartyBrowsesFillsRemovesAndHires()
    {
        // Slot 3, then one step right, highlights Mint. Selecting gives the party shown, which the
        // closing-up rule test further down explains.
        Do("tap heroslot3", "wait 1", "tap CycleRight", "wait 1");
        Assert.Equal((int)heroID.Mint, M.highlightedHero);
        Do("tap selectButton", "wait 1");
        Assert.Equal(new[] { heroID.Cedric, heroID.Mint, heroID.empty, heroID.empty }, DB.activeParty);
        // A right-to-left swipe moves the browser past Mint to a locked hero. The hire price is
        // then set exactly, so gold must end at 0.
        Do("swipe 1200 400 700 400", "wait 1");
        int swiped = M.highlightedHero;
        Assert.True(swiped > (int)heroID.Mint && !Hero((heroID)swiped).unlocked);
        int hire = (int)Call("calculateHeroPrice");
        DB.gold = hire;
        Do("tap hireButton", "wait 1");
        Assert.True(Hero((heroID)swiped).unlocked);
        Assert.Equal(0, DB.gold);
        // Removing slot 1 moves Mint to the front and hides the second portrait in the player's
        // row.
        Do("tap heroslot1", "wait 1", "tap removeButton", "wait 1");
        Assert.Equal(new[] { heroID.Mint, heroID.empty, heroID.empty, heroID.empty }, DB.activeParty);
        Assert.False(M.partyDisplays[0].portraits[1].enabled);
    }

    [Fact]
    public void StatsShowTheirTextWhenTappedAndScrollWhenDragged()
    {
        HeroData mint = Hero(heroID.Mint);
        // Top-tier gear and every talent push the number of shown stats above ten, so the list has
        // room to scroll.
        mint.equipment[1].id = itemID.leather7;
        mint.equipment[2].id = itemID.crown7;
        mint.equipment[3].id = itemID.orb7;
        foreach (TalentData t in mint.talents)
        {
            t.active = true;
        }
        Do("tap buttonSkill", "wait 1", "tap statSlots#2", "wait 1");
        // Tapping the second stat slot puts that slot's stat definition name in the description
        // title.
        Assert.Equal(M.statDefinitions[M.statSlots[1].whichStat].name, M.descriptionTitle.text);
        Assert.True((int)Get("totalStatsShown") > 10);
        // Dragging the ninth slot onto the first must lift the slider's local y above 0.5.
        Do("drag statSlots#9 statSlots", "wait 1");
        Assert.True(M.statSlider.localPosition.y > 0.5f);
    }

    [Fact]
    public void TheQuestMapOpensDragsLocksOnAPinAndStartsItsQuest()
    {
        Do("tap buttonBattle", "wait 1.5");
        // Opening the map puts mapGroup at y 0 and locks onto an open pin whose plaque shows its
        // quest's level. Escape removes the plaque and returns the map to y -100.
        Assert.Equal(0f, M.mapGroup.position.y);
        QuestPin locked = (QuestPin)Get("closestPin");
        Assert.True(locked.isOpen);
        Assert.Contains("levelPlaqueText: 等级 " + DB.zones.zones[locked.zone].generatedQuests[locked.quest].level, Do("show"));
        Assert.DoesNotContain("levelPlaqueText", Do("key Escape", "wait 1", "show"));
        Assert.Equal(-100f, M.mapGroup.position.y);
        Do("tap buttonBattle", "wait 1.5");
        Vector3 before = M.mapSlider.position;
        // A vertical swipe pans the map slider.
        Do("swipe 960 540 960 900");
        Assert.NotEqual(before, M.mapSlider.position);
        QuestPin other = M.questPins.First(p => p.zone != -1 && p != locked);
        string pin = "pin" + Array.IndexOf(M.questPins, other);
        // The first tap on another pin moves the lock there and closes the old pin. A second tap
        // starts that pin's quest, sets activeZone and activeQuest, and passes through the
        // transfer scene into main.
        Do("tap " + pin, "wait 1.5");
        Assert.Same(other, Get("closestPin"));
        Assert.True(other.isOpen && !locked.isOpen);
        string started = Do("tap " + pin, "wait 3");
        Assert.Equal(other.zone, DB.activeZone);
        Assert.Equal(other.quest, DB.activeQuest);
        Assert.Contains("scene: transfer", started);
        Assert.Contains("scene: main", started);
    }

    [Fact]
    public void TheLobbyConnectsJoinsANamedRoomAndGoesBackOffline()
    {
        Do("tap buttonMulti", "wait 1");
        // The multiplayer button raises the on-screen keyboard. Typing nothing leaves Photon
        // offline.
        Assert.NotNull(TouchScreenKeyboard.current);
        Do("type", "wait 1");
        Assert.True(PhotonNetwork.offlineMode);
        // Typing a room name connects and sets multiplayer. The doubled backslashes match show,
        // which prints the notice's newlines as \n. A third press goes back offline.
        Do("tap buttonMulti", "wait 1", "type 龙穴", "wait 2");
        Assert.False(PhotonNetwork.offlineMode);
        Assert.True(DB.multiplayer);
        Assert.Contains("noticeText: 已连接: " + DB.regions[DB.region].theName + "\\n房间: 龙穴\\nPing: ", Do("show"));
        Do("tap buttonMulti", "wait 2");
        Assert.True(PhotonNetwork.offlineMode);
        Assert.False(DB.multiplayer);
    }

    [Fact]
    public void TheMenuTutorialFrom100WalksThroughThePartyAndTheMap()
    {
        DB.tutorialProgress = 100;
        // A reload at progress 100 opens the menu tutorial on tutorialStrings[16]. The first tap
        // shows the finger over hero slot position 2, and the second reaches 103.
        Reload();
        Assert.Equal(DB.tutorialStrings[16], Dialog.text.text);
        Assert.Contains("text: " + DB.tutorialStrings[16], Do("show"));
        TapAway();
        Finger finger = (Finger)Get("tutorialFinger");
        Assert.True(finger.active);
        Assert.Equal(M.heroSlotPositions[2].position, finger.transform.position);
        TapAway();
        Assert.Equal(103, DB.tutorialProgress);
        // leaving at step 103 saves 100, so the next start replays the step
        Assert.Contains("scene: title", Do("tap buttonExit", "wait 2"));
        // Splitting the save on '|' gives the tutorial progress at index 6.
        Assert.Equal("100", File.ReadAllText(Path.Combine(save, "Slot0")).Split('|')[6]);
        // A new host on the same folder replays the dialog from tutorialStrings[16].
        host = new GameHost(save, 1);
        Do("wait 0.5");
        Assert.Equal(DB.tutorialStrings[16], Dialog.text.text);
        TapAway();
        TapAway();
        // Two taps move the dialog to its hide position. Near allows 0.01 because float positions
        // rarely match exactly.
        Assert.Equal(Dialog.hidePosition, Dialog.transform.position, new Near());
        // Tapping heroslot1 leaves the menu in main; only heroslot3 advances the step, to 104.
        Do("tap heroslot1", "wait 0.5");
        Assert.Equal("main", Get("menuState"));
        Do("tap heroslot3", "wait 1");
        Assert.Equal(104, DB.tutorialProgress);
        TapAway();
        TapAway();
        TapAway();
        Assert.Equal(106, DB.tutorialProgress);
        Do("tap backToMain", "wait 1");
        Assert.Equal(DB.tutorialStrings[20], Dialog.text.text);
        TapAway();
        TapAway();
        Do("tap buttonBattle", "wait 1");
        Assert.Equal(109, DB.tutorialProgress);
        // Three exit presses end at progress 111 with menuMode back at 0.
        Do("tap buttonExit", "wait 0.5", "tap buttonExit", "wait 0.5", "tap buttonExit", "wait 1");
        Assert.Equal(111, DB.tutorialProgress);
        Assert.Equal(0, Get("menuMode"));
    }

    [Fact]
    public void TheTutorialFrom200TheArenaTipAndTheThanksDialog()
    {
        DB.tutorialProgress = 200;
        // From 200, three taps reach 205. The skill screen then shows tutorialStrings[27], and
        // four more taps end the tutorial at -1.
        Reload();
        Assert.Equal(DB.tutorialStrings[23], Dialog.text.text);
        TapAway();
        TapAway();
        TapAway();
        Assert.Equal(205, DB.tutorialProgress);
        Do("tap buttonSkill", "wait 1");
        Assert.Equal(DB.tutorialStrings[27], Dialog.text.text);
        for (int i = 0; i < 4; i++)
        {
            TapAway();
        }
        Assert.Equal(-1, DB.tutorialProgress);
        Assert.Equal(0, Get("menuMode"));

        // At level 12, opening the map shows the arena tip, tutorialStrings[31]. Three taps set
        // arenaTutorial to -1.
        DB.level = 12;
        Reload();
        Do("tap buttonBattle", "wait 1");
        Assert.Equal(DB.tutorialStrings[31], Dialog.text.text);
        for (int i = 0; i < 3; i++)
        {
            TapAway();
        }
        Assert.Equal(-1, DB.arenaTutorial);

        // thanksForPlaying 1 shows the thanks dialog on load, with strings 34 and then 36. After
        // the last tap and a wait, it becomes -1.
        DB.thanksForPlaying = 1;
        Reload();
        Assert.Equal(DB.tutorialStrings[34], Dialog.text.text);
        TapAway();
        TapAway();
        Assert.Equal(DB.tutorialStrings[36], Dialog.text.text);
        TapAway();
        Do("wait 1");
        Assert.Equal(-1, DB.thanksForPlaying);
        Assert.Equal(0, Get("menuMode"));
    }

    [Fact]
    public void PauseSavesCurrenciesAreCappedAndKeyLStartsTheLastZone()
    {
        string slot = Path.Combine(save, "Slot0");
        // A pause with bag slot 0 grabbed writes no save; with grabbedInv at -1, the pause writes
        // Slot0.
        File.Delete(slot);
        M.grabbedInv = 0;
        Do("pause");
        Assert.False(File.Exists(slot));
        M.grabbedInv = -1;
        Do("pause");
        Assert.True(File.Exists(slot));

        // After a second of frames, gold over the cap and negative crystals both read 1000000.
        DB.gold = 2000000;
        DB.crystals = -500;
        Do("wait 1");
        Assert.Equal(1000000, DB.gold);
        Assert.Equal(1000000, DB.crystals);

        // the debug key starts zone 6's first quest, generated once the battle tutorial is over
        DB.tutorialMode = false;
        // The reload regenerates quests with the battle tutorial over, so zone 6's quest exists
        // for key L.
        Reload();
        Assert.Contains("scene: main", Do("key L", "wait 3"));
        Assert.Equal(6, DB.activeZone);
        Assert.Equal(0, DB.activeQuest);
    }

    // The rules the jobs rest on.

    [Fact]
    public void PricesGoByTierAndRankAndTrinketsByRank()
    {
        // Sword2 is tier 2 and is priced from tiers[1]. At rank 3 it costs tiers[1] × 19 / 10 to
        // buy and tiers[1] × 19 / 40 to sell back. ring1 is priced by rank instead: rank 2 gives
        // tiers[2], and rank 9 gives tiers[7] × 16 / 10.
        int[] tiers = DB.items.priceTiers;
        Assert.Equal(2, DB.items.items[(int)itemID.sword2].tier);
        Assert.Equal(tiers[1] * 19 / 10, Call("calculatePrice", (int)itemID.sword2, 3, false));
        Assert.Equal(tiers[1] * 19 / 40, Call("calculatePrice", (int)itemID.sword2, 3, true));
        Assert.Equal(tiers[2], Call("calculatePrice", (int)itemID.ring1, 2, false));
        Assert.Equal(tiers[7] * 16 / 10, Call("calculatePrice", (int)itemID.ring1, 9, false));

        // Upgrade prices follow tier - 1 + rank for ordinary items (sword2 at rank 3 gives up[4])
        // and rank alone for trinkets. Both clamp to the last entry at rank 40.
        int[] up = DB.items.upgradePriceTiers, trinket = DB.items.trinketUpgradePriceTiers;
        Assert.Equal(up[1 + 3], Call("calculateUpgradePrice", (int)itemID.sword2, 3));
        Assert.Equal(up[up.Length - 1], Call("calculateUpgradePrice", (int)itemID.sword2, 40));
        Assert.Equal(trinket[4], Call("calculateUpgradePrice", (int)itemID.ring1, 4));
        Assert.Equal(trinket[trinket.Length - 1], Call("calculateUpgradePrice", (int)itemID.ring1, 40));

        // Skill price is skillPrices[talentPoints], clamped to the last entry; the hire price
        // indexes hirePrices by the count of unlocked heroes and clamps the same way.
        int[] skill = DB.heroes.skillPrices;
        Hero(heroID.Brom).talentPoints = 2;
        Assert.Equal(skill[2], Call("calculateSkillPrice", (int)heroID.Brom));
        Hero(heroID.Brom).talentPoints = 99;
        Assert.Equal(skill[skill.Length - 1], Call("calculateSkillPrice", (int)heroID.Brom));

        Assert.Equal(DB.heroes.hirePrices[DB.heroes.heroes.Count(h => h.unlocked)], Call("calculateHeroPrice"));
        foreach (HeroData h in DB.heroes.heroes)
        {
            h.unlocked = true;
        }
        Assert.Equal(DB.heroes.hirePrices[DB.heroes.hirePrices.Length - 1], Call("calculateHeroPrice"));
    }

    /// <summary>
    /// Sets the grabbed item's source (bag, gear or shop index, with -1 for the others) and its id
    /// with no return price, then asks validDestination about the target.
    /// </summary>
    bool Valid(int inv, int gear, int shop, itemID item, Transform to)
    {
        M.grabbedInv = inv;
        M.grabbedGear = gear;
        M.grabbedShop = shop;
        Set("grabbedItemID", item);
        Set("grabbedItemReturnPrice", -1);
        return (bool)Call("validDestination", to);
    }

    [Fact]
    public void ValidDestinationFollowsPermissionsPricesAndTheWeaponRule()
    {
        // With hero slot 1 selected, a sword fits only gear slot 0 and a staff fits nowhere. A bag
        // item may be dropped on bag slot 1 even though ring1 is there.
        Set("selectedHeroSlot", 1);
        Transform[] gear = M.gearIcons.Select(g => g.transform).ToArray(), bag = M.inventoryIcons.Select(g => g.transform).ToArray();
        DB.inventory[1].id = itemID.ring1;
        Assert.True(Valid(0, -1, -1, itemID.sword2, gear[0]));
        Assert.False(Valid(0, -1, -1, itemID.sword2, gear[1]));
        Assert.False(Valid(0, -1, -1, itemID.staff1, gear[0]));
        Assert.True(Valid(0, -1, -1, itemID.sword2, bag[1]));
        // sandals1 costs 40. Exactly 40 gold buys it into the empty bag slot but not onto the
        // ring's slot, and 39 gold refuses it.
        DB.gold = 40;
        Assert.True(Valid(-1, -1, 0, itemID.sandals1, bag[0]));
        Assert.False(Valid(-1, -1, 0, itemID.sandals1, bag[1]));
        DB.gold = 39;
        Assert.False(Valid(-1, -1, 0, itemID.sandals1, bag[0]));
        // From gear, the weapon may not go to the empty bag slot, while slot 1 may. Onto ring1,
        // only the ring from gear slot 3 may go. crown1 may move to gear slot 3, but leather may
        // not go to slot 2.
        Assert.False(Valid(-1, 0, -1, itemID.sword1, bag[0]));
        Assert.True(Valid(-1, 1, -1, itemID.leather1, bag[0]));
        Assert.False(Valid(-1, 1, -1, itemID.leather1, bag[1]));
        Assert.True(Valid(-1, 3, -1, itemID.ring1, bag[1]));
        Assert.True(Valid(-1, 2, -1, itemID.crown1, gear[3]));
        Assert.False(Valid(-1, 1, -1, itemID.leather1, gear[2]));
    }

    [Fact]
    public void ThePartyClosesUpWhenASlotIsEmptiedOrFilled()
    {
        // party is the Database's own array, so Array.Copy edits it in place and the asserts see
        // what the methods did.
        heroID[] party = DB.activeParty;
        Array.Copy(new[] { heroID.Cedric, heroID.Mint, heroID.Brom, heroID.Lyra }, party, 4);
        Set("selectedHeroSlot", 1);
        // Emptying slot 1 shifts the later heroes left and pads the end with empty.
        Call("emptyPartySlot");
        Assert.Equal(new[] { heroID.Cedric, heroID.Brom, heroID.Lyra, heroID.empty }, party);

        Array.Copy(new[] { heroID.Cedric, heroID.empty, heroID.empty, heroID.empty }, party, 4);
        Set("selectedHeroSlot", 3);
        M.highlightedHero = (int)heroID.Mint;
        // Filling slot 3 while slot 1 is empty puts Mint in slot 1 and moves the selection there.
        Call("fillPartySlot");
        Assert.Equal(new[] { heroID.Cedric, heroID.Mint, heroID.empty, heroID.empty }, party);
        Assert.Equal(1, Get("selectedHeroSlot"));

        // a hero already in the party swaps places instead of showing twice
        M.highlightedHero = (int)heroID.Cedric;
        Call("fillPartySlot");
        Assert.Equal(new[] { heroID.Mint, heroID.Cedric, heroID.empty, heroID.empty }, party);
    }

    [Fact]
    public void SendPartyFrameDrawsTheSendersRow()
    {
        // Brom and Nyx fill the first two portraits, and the 999s leave the other two hidden. The
        // row drawn is partyDisplays[1], with "Lv. " plus the level and readySprites[2]. A second
        // call with the last flag true switches the mark to readySprites[0].
        Call("sendPartyFrame", (int)heroID.Brom, (int)heroID.Nyx, 999, 999, "远方", 7, 5, false, false);
        MainMenu.PartyDisplay row = M.partyDisplays[1];
        Assert.Equal(new[] { true, true, false, false }, row.portraits.Select(p => p.enabled));
        Assert.Same(M.portraits[(int)heroID.Nyx], row.portraits[1].sprite);
        Assert.Equal("远方", row.playerName.text);
        Assert.Equal("Lv. 7", row.playerLevel.text);
        Assert.Same(M.readySprites[2], row.readyMark.sprite);
        Call("sendPartyFrame", 0, 999, 999, 999, "房主", 9, 6, false, true);
        Assert.Same(M.readySprites[0], row.readyMark.sprite);
    }

    [Fact]
    public void DescriptionTextWrapsAtSpacesToThePanelWidth()
    {
        // Thirty eight-letter words joined by spaces make 269 characters. With the head at 0 and
        // this target, the menu fills descriptionBody during the wait.
        string words = string.Join(" ", Enumerable.Repeat("abcdefgh", 30));
        M.descriptionBody.text = "";
        Set("descriptionBodyHead", 0);
        Set("descriptionBodyTarget", words);
        Do("wait 5");
        string[] lines = M.descriptionBody.text.Split('\n');
        Assert.True(lines.Length > 2);
        // Each line's width, at 0.1 per character times the body's world x scale, must stay within
        // 6.995. Joining the lines with spaces must restore the input, so breaks fall only at
        // spaces.
        Assert.All(lines, l => Assert.True(l.Length * 0.1f * M.descriptionBody.transform.lossyScale.x <= 6.995f));
        Assert.Equal(words, string.Join(" ", lines));
    }

    class Near : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        /// <summary>
        /// GetHashCode returns 0 so only Equals decides equality, with any two vectors under 0.01
        /// apart counting as equal.
        /// </summary>
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;
        public int GetHashCode(Vector3 v) => 0;
    }
}
