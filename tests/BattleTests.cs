/*
 * Runs the battle scene in-process through a GameHost that takes text commands (wait, tap, key,
 * drag, pause, show) and returns text, which the tests search for scene changes such as "scene:
 * mainmenu". Battle sets up the DATABASE for a chosen zone, quest and party, requests "main" and
 * waits until MotherBrain has actors. The static helpers then find MotherBrain, heroes by clone
 * name and the spawned enemies. Each test builds its own host on a fresh save folder, and Dispose
 * resets Player and deletes that folder. AssemblyInfo runs the tests one at a time, since the
 * stubs' SceneManager and Resources keep static state.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The battle ("main") through MotherBrain as host/ builds it: one test a job, then the rules.
public class BattleTests : IDisposable
{
    /// <summary>
    /// The GUID makes the folder unique; xUnit builds a new instance for each test, so no two tests
    /// share a save.
    /// </summary>
    string save = Path.Combine(Path.GetTempPath(), "battle-" + Guid.NewGuid().ToString("N"));
    GameHost host;

    public void Dispose()
    {
        // xUnit calls Dispose after each test, failed ones included, so the next test starts
        // without this one's player state or save files.
        Player.Reset();
        if (Directory.Exists(save))
        {
            Directory.Delete(save, true);
        }
    }

    static Database DB => GameObject.Find("DATABASE").GetComponent<Database>();
    /// <summary>
    /// Gives null until the scene has built its MotherBrain; Battle's WaitFor depends on that.
    /// </summary>
    static MotherBrain Brain => UnityEngine.Object.FindObjectsOfType<MotherBrain>().FirstOrDefault();
    /// <summary>
    /// Matches the "(Clone)" suffix that instantiated actors carry; First throws when no such actor
    /// exists, which fails the test at that point.
    /// </summary>
    static Actor A(string name) => Brain.actorList.First(a => a != null && a.name == name + "(Clone)");
    /// <summary>
    /// Spawned enemies are the actors in use that are neither heroes nor hero minions; pooled
    /// enemies not yet used stay out.
    /// </summary>
    static Actor[] Spawned => Brain.actorList.Where(a => a != null && a.inUse && !a.isHero && !a.isHeroMinion).ToArray();

    // A save past the tutorial with this party, the zones before `zone` cleared, then quest `quest`
    // of `zone` (-1: the arena) started as the menu's StartQuest leaves the DATABASE.
    Database Battle(int zone, int quest, params heroID[] party)
    {
        host = new GameHost(save, 1);
        Database db = DB;
        db.tutorialMode = false;
        db.tutorialProgress = 300;
        db.spawningDisabled = false;
        // An arena run sets level 12; any other quest keeps the save's level.
        db.level = quest < 0 ? 12 : db.level;
        // Fills all four slots, so a party of two leaves slots 2 and 3 as heroID.empty.
        for (int i = 0; i < 4; i++)
        {
            db.activeParty[i] = i < party.Length ? party[i] : heroID.empty;
        }
        for (int z = 0; z < zone; z++)
        {
            db.zones.zones[z].bossDefeated = true;
        }
        db.generateQuests();
        QuestData[] quests = db.zones.zones[zone].generatedQuests;
        db.activeZone = zone;
        // A quest of -1 picks the last generated quest of the zone.
        db.activeQuest = quest < 0 ? quests.Length - 1 : quest;
        QuestData q = quests[db.activeQuest];
        // Only entries other than -1 count as pulls, so pulls {3, 5, -1, -1} give a pullCount of
        // 2.
        db.pullCount = q.pulls.Count(p => p != -1);
        db.monsterLevel = q.level;
        db.bossQuest = q.boss;
        db.arenaMode = q.arena;
        // LoadScene only records the request. The host builds the scene at frame end, so the code
        // below advances game time until MotherBrain has actors, for at most 5 seconds.
        SceneManager.LoadScene("main");
        WaitFor(() => Brain != null && Brain.actorList.Length > 0, 5f);
        return db;
    }

    static void KillPull()
    {
        foreach (Actor a in Spawned)
        {
            // 1e7 damage is far above any health used in these tests, so every spawned enemy dies.
            a.takeDamage(1e7f, null, false);
        }
    }

    /// <summary>
    /// Checks done before each half-second step, so 5 seconds means at most 10 "wait 0.5" commands.
    /// It returns the host's combined output without failing on timeout, and callers assert
    /// afterwards.
    /// </summary>
    string WaitFor(Func<bool> done, float seconds)
    {
        string said = "";
        for (float t = 0f; t < seconds && !done(); t += .5f)
        {
            said += host.Do("wait 0.5");
        }
        return said;
    }

    [Fact]
    public void StartBringsThePartyTheirMinionsTheEnemyPoolsMapMusicAndDots()
    {
        Database db = Battle(0, 0, heroID.Cedric, heroID.Mint, heroID.Cyrus);
        MotherBrain b = Brain;
        Assert.Equal(1, b.readyPlayers);
        Assert.True(b.allPlayersReady);
        Actor cedric = A("Cedric"), cyrus = A("Cyrus");
        // The hero starts more than 10 units left of its start position and walks in. After "wait
        // 4" it must be within 3 units.
        Assert.True(cedric.myState == ActorState.moving && cedric.myTransform.position.x < b.startPositions[0].position.x - 10f);
        StatPack s = db.compileStats(heroID.Cedric);
        Assert.Equal(s.maxHealth, cedric.stats.maxHealth);
        Assert.Equal(s.weaponPower, cedric.stats.weaponPower);
        Assert.True(cedric.isHero && cedric.controllable && cedric.inUse && cedric.myPlayerID == PhotonNetwork.player.ID);
        Assert.Equal(1, cedric.coreSkillsAvailable);
        Assert.Equal(new[] { cedric, A("Mint"), cyrus }, b.heroQuickSelect.Take(3));
        host.Do("wait 4");
        Assert.True(cedric.myTransform.position.x > b.startPositions[0].position.x - 3f);
        Actor[] pool = cyrus.myMinions[0].pool;
        Assert.Equal(2, pool.Length);
        // Minion max health is 40% of Cyrus's compiled max health: 250 gives 100.
        Assert.All(pool, m => Assert.True(m.isHeroMinion && !m.inUse && m.stats.maxHealth == db.compileStats(heroID.Cyrus).maxHealth * .4f));
        Assert.All(pool, m => Assert.False(Enum.IsDefined(m.enemyType)));    // so spawnEnemy never takes a minion
        int bats = b.actorList.Count(a => a.enemyType == enemyID.bat && !a.isHero && !a.isHeroMinion);
        // The test expects eight bats in the enemy pool.
        Assert.Equal(8, bats);
        Assert.NotNull(GameObject.FindWithTag("Map").GetComponent<Background>());
        Assert.StartsWith("Music/", b.music.clip.name);
        Assert.Equal(db.pullCount, b.progressDots.Length);
        Assert.True(b.progressDots[0].grow);
        Assert.Equal(b.actorList.Length, UnityEngine.Object.FindObjectsOfType<HealthBar>().Length);
    }

    [Fact]
    public void PullsArriveInTimeTheNextStartsWhenOneIsClearedAndTheLastWins()
    {
        Database db = Battle(0, 0, heroID.Cedric, heroID.Mint);
        // A gold reward makes the victory visible as a rise in db.gold.
        db.zones.zones[0].generatedQuests[0].reward = questReward.gold;
        int gold = db.gold;
        // With waits of 2.4 and then 0.7, the first pull must arrive after 2.4 s and by 3.1 s.
        host.Do("wait 2.4");
        Assert.Empty(Spawned);
        host.Do("wait 0.7");
        Assert.NotEmpty(Spawned);
        Assert.All(Spawned, a => Assert.True(a.activePull && a.myTarget != null && a.myTarget.isHero));
        MotherBrain b = Brain;
        // Kills every spawned enemy before each check, until the second progress dot starts to
        // grow.
        string said = WaitFor(() => { KillPull(); return b.progressDots[1].grow; }, 60f);
        Assert.True(b.progressDots[0].cleared);
        Assert.True(b.progressDots[1].show);
        // At most 200 half-second steps, so 100 s of game time.
        for (int i = 0; i < 200 && !said.Contains("scene: mainmenu"); i++)
        {
            KillPull();
            said += host.Do("wait 0.5");
        }
        // The transfer scene must come directly before the main menu.
        Assert.Contains("scene: transfer\nscene: mainmenu", said);
        Assert.True(DB.gold > gold);
        // The save file starts with the player name and the new gold total, separated by '|'.
        Assert.StartsWith(DB.playerName + "|" + DB.gold + "|", File.ReadAllText(Path.Combine(save, "Slot" + DB.activeSave)));
    }

    [Fact]
    public void HeroesAreSelectedByTapFrameAndKeyAndDraggedToGroundEnemyAndAlly()
    {
        Battle(0, 0, heroID.Cedric, heroID.Mint, heroID.Lyra);
        // 3.2 s passes the 3.1 s by which the first pull has arrived (see the pull test above).
        host.Do("wait 3.2");
        host.Do("tap Cedric");
        Assert.Equal(A("Cedric"), Brain.selectedHero);
        host.Do("tap partyFrames#2");
        Assert.Equal(A("Mint"), Brain.selectedHero);
        host.Do("key 3");
        Assert.Equal(A("Lyra"), Brain.selectedHero);
        // Dragging onto the ground moves Cedric toward the origin; after 3 s he must be within 0.5
        // of it.
        host.Do("drag Cedric ground");
        host.Do("wait 3");
        Assert.True(Vector3.Distance(A("Cedric").myTransform.position, Vector3.zero) < .5f);
        host.Do("drag Lyra bat");
        Assert.Equal(enemyID.bat, A("Lyra").myTarget.enemyType);
        host.Do("drag Mint Lyra");
        Assert.Equal(A("Lyra"), A("Mint").myTarget);
    }

    [Fact]
    public void SpecialsGoByButtonAndKeyUseChargesShadeTheirCooldownAndQueue()
    {
        Battle(0, 0, heroID.Cedric, heroID.Mint);
        host.Do("wait 3.2");
        Actor mint = A("Mint"), cedric = A("Cedric");
        ActionData heal = mint.actionList.actionList[mint.specials[0]];
        // Key 2 selects the second party member, Mint, as key 3 selected Lyra above, and Ability1
        // then casts her first special.
        host.Do("key 2");
        host.Do("wait 0.2");
        host.Do("tap Ability1");
        Assert.Equal(ActorState.specialAction, mint.myState);
        Assert.Equal(0, heal.charges);
        host.Do("wait 1");
        // One second into the cooldown the shade still covers over 70% of its height.
        Assert.True(Brain.abilityShades[0].localScale.y > .7f);
        // With no charge left, key q queues special 0 instead of casting it.
        host.Do("key q");
        Assert.Equal(0, mint.queuedSpecial);
        Assert.True(Brain.chaserLights[0].enabled);
        // The queue clears when the charge returns and the special is cast, which uses the charge
        // again.
        WaitFor(() => mint.queuedSpecial == -1, 10f);
        Assert.Equal(-1, mint.queuedSpecial);
        Assert.Equal(0, heal.charges);
        host.Do("wait 0.1");
        Assert.True(Brain.abilityShades[0].localScale.y > .8f);
        // Cedric is sent walking first, so key q queues his special instead of casting it, and its
        // charge stays at 1.
        cedric.moveCommand(new Vector3(-9f, 0f, 4f));
        host.Do("key 1");
        host.Do("key q");
        Assert.Equal(0, cedric.queuedSpecial);
        Assert.Equal(1, cedric.actionList.actionList[0].charges);
    }

    [Fact]
    public void PauseResumesAndSurrenderLoses()
    {
        Battle(0, 0, heroID.Cedric);
        host.Do("wait 3.2");
        host.Do("tap pause");
        // Pause puts the menu group at y 11.3 and nearly stops time. Resume moves it back to y 100
        // and restores timeScale 1.
        Assert.Equal(11.3f, Brain.pauseMenuGroup.position.y);
        Assert.True(Time.timeScale < .001f);
        host.Do("tap resume");
        Assert.Equal(100f, Brain.pauseMenuGroup.position.y);
        Assert.Equal(1f, Time.timeScale);
        // Escape opens the same pause menu.
        host.Do("key escape");
        host.Do("wait 0.2");
        Assert.Equal(11.3f, Brain.pauseMenuGroup.position.y);
        host.Do("tap surrender");
        Assert.Contains("scene: mainmenu", host.Do("wait 9"));
    }

    [Fact]
    public void VictoryGivesEachRewardTypeFillsTheXPBarLevelsUpAndSaves()
    {
        // Runs reward types 0 to 5, each on a new host and battle but with the same save folder.
        for (int type = 0; type <= 5; type++)
        {
            Database db = Battle(0, 0, heroID.Cedric);
            host.Do("wait 3.2");
            A("Cedric").stats.bonusGold = 3f;
            A("Cedric").stats.bonusXP = .5f;
            // Leaves the hero 20 XP short of the next level, so the reward's XP causes one
            // level-up.
            db.xp = db.xpTable[db.level] - 20;
            int level = db.level, gold = db.gold, sp = db.skillPoints, cr = db.crystals, items = db.inventory.Count(i => i.id != itemID.empty);
            // The expected numbers follow from the assertions below. Type 0 gives 30 XP, leaving
            // 10 after the level-up, and 21 + 30 = 51 gold.
            Brain.photonView.RPC("victoryRPC", PhotonTargets.All, type, 10, -1, 20, 7, 3);
            Assert.Contains("scene: mainmenu", host.Do("wait 19"));
            // Integer maths: type 5 gives 30 * 25 / 10 = 75 XP, type 4 gives 30 + 15 = 45, and the
            // other types give 30.
            int xp = 30 * (type == 5 ? 25 : 10) / 10 + (type == 4 ? 15 : 0);
            Assert.Equal(level + 1, db.level);
            Assert.Equal(xp - 20, db.xp);
            Assert.Equal(gold + 21 + (type == 0 ? 30 : 0), db.gold);
            // Skill points rise by the table entry for the new level, plus 15 more for type 2.
            Assert.Equal(sp + db.skillPointGainTable[level + 1] + (type == 2 ? 15 : 0), db.skillPoints);
            Assert.Equal(cr + (type == 3 ? 30 : 0), db.crystals);
            // Only types 1 and 5 add an item to the inventory.
            Assert.Equal(items + (type == 1 || type == 5 ? 1 : 0), db.inventory.Count(i => i.id != itemID.empty));
            Assert.StartsWith(db.playerName + "|" + db.gold + "|", File.ReadAllText(Path.Combine(save, "Slot" + db.activeSave)));
        }
    }

    [Fact]
    public void ABossVictoryMarksTheBossAndZoneFoursLeadsToThanks()
    {
        Database db = Battle(4, 2, heroID.Cedric);
        Assert.True(db.bossQuest);
        host.Do("wait 3.2");
        Brain.photonView.RPC("victoryRPC", PhotonTargets.All, 5, 0, -1, 10, 0, 25);
        // Zone 4's boss quest ends in the thanks scene, not the menu, and sets host.ended.
        Assert.Contains("scene: thanks", host.Do("wait 19"));
        Assert.True(db.zones.zones[4].bossDefeated);
        Assert.Equal(1, db.thanksForPlaying);
        Assert.True(host.ended);
    }

    [Fact]
    public void DefeatComesWhenEveryHeroFalls()
    {
        Database db = Battle(0, 0, heroID.Cedric, heroID.Mint);
        // Sets the progress to 111 so that the defeat can be seen moving it to 201.
        db.tutorialProgress = 111;
        host.Do("wait 3.2");
        A("Cedric").takeDamage(1e7f, null, false);
        // One fallen hero doesn't end the battle: the host still lists actors, and Cedric stays in
        // use at 0 health.
        Assert.Contains("actors:", host.Do("wait 2") + host.Do("show"));
        Assert.True(A("Cedric").inUse && A("Cedric").health == 0f);
        A("Mint").takeDamage(1e7f, null, false);
        Assert.Contains("scene: mainmenu", host.Do("wait 9"));
        Assert.Equal(201, db.tutorialProgress);
    }

    [Fact]
    public void ArenaWavesGrowStrongerPayEachWaveAndEndWithRecordAndTotals()
    {
        Database db = Battle(0, -1, heroID.Cedric, heroID.Mint);
        Assert.True(db.arenaMode);
        host.Do("wait 3.2");
        int loot = db.gold + db.skillPoints + db.crystals;
        Actor enemy = Spawned[0];
        float health = enemy.stats.maxHealth;
        WaitFor(() => { KillPull(); return Brain.waveText.text == "2"; }, 60f);
        Assert.Equal("2", Brain.waveText.text);
        // The same pooled actor comes back one level stronger: its max health rises by its enemy
        // type's statsPerLevel.maxHealth.
        Assert.Equal(health + db.enemies.enemies[(int)enemy.enemyType].statsPerLevel.maxHealth, enemy.stats.maxHealth);
        host.Do("wait 1");
        Assert.True(db.gold + db.skillPoints + db.crystals > loot);
        // Clearing wave 1 sets the arena record to 1.
        Assert.Equal(1, db.arenaRecord);
        foreach (Actor a in Brain.actorList.Where(a => a.isHero))
        {
            a.takeDamage(1e7f, null, false);
        }
        host.Do("wait 12");
        Assert.Equal("已清除波数: 1", Brain.wavesClearedText[0].text);
        // The totals texts at indexes 0, 2 and 4 must add up to the gold, skill points and
        // crystals gained in the run.
        Assert.Equal((db.gold + db.skillPoints + db.crystals - loot).ToString(), (int.Parse(Brain.arenaTotalsText[0].text) + int.Parse(Brain.arenaTotalsText[2].text) + int.Parse(Brain.arenaTotalsText[4].text)).ToString());
        Assert.Contains("scene: mainmenu", host.Do("wait 8"));
    }

    [Fact]
    public void TheBattleTutorialOfANewSaveLeadsToTheMenuTutorial()
    {
        // A new save, with no Battle setup, starts in tutorial mode from the menu's battle button.
        host = new GameHost(save, 1);
        host.Do("tap buttonBattle");
        Assert.True(DB.tutorialMode);
        host.Do("wait 2");
        host.Do("tap pin0");
        host.Do("wait 1");
        // The second tap on pin0 starts the battle scene.
        Assert.Contains("scene: main", host.Do("tap pin0") + host.Do("wait 6"));
        Assert.Equal(2, DB.tutorialProgress);
        // Seven taps take the tutorial progress from 2 to 9.
        for (int i = 0; i < 7; i++)
        {
            host.Do("tap ground");
        }
        Assert.Equal(9, DB.tutorialProgress);
        for (int i = 0; i < 4; i++)
        {
            // Drags Mint and Cedric by turns onto the tutorial circle, four times, which brings
            // the progress to 10.
            host.Do("drag " + (i % 2 == 0 ? "Mint" : "Cedric") + " TutorialCircle");
            host.Do("wait 3");
        }
        Assert.Equal(10, DB.tutorialProgress);
        host.Do("tap ground");
        host.Do("wait 1");
        Assert.Equal(12, DB.tutorialProgress);
        host.Do("drag Cedric bat");
        WaitFor(() => DB.tutorialProgress == 13, 10f);
        host.Do("tap ground");
        WaitFor(() => DB.tutorialProgress == 15, 10f);
        Assert.True(Brain.autoAttacksDisabled);
        host.Do("tap ground");
        host.Do("drag Cedric bat");
        WaitFor(() => DB.tutorialProgress == 17, 10f);
        Assert.True(A("Cedric").health < A("Cedric").stats.maxHealth);
        host.Do("tap ground");
        host.Do("tap ground");
        host.Do("wait 5");
        Assert.Equal(19, DB.tutorialProgress);    // only Mint's heal fills Cedric
        host.Do("drag Mint Cedric");
        WaitFor(() => DB.tutorialProgress == 20, 20f);
        // These steps take the tutorial progress from 20 to 26.
        foreach (string step in new[] { "tap ground", "tap Mint", "tap ground", "tap Ability1", "wait 1", "tap ground", "tap ground" })
        {
            host.Do(step);
        }
        Assert.Equal(26, DB.tutorialProgress);
        Assert.Contains("scene: mainmenu", host.Do("wait 4"));
        Assert.False(DB.tutorialMode);
        Assert.Equal(new[] { heroID.Cedric, heroID.Mint }, DB.activeParty.Take(2));
    }

    [Fact]
    public void LeavingTheAppOrLosingTheConnectionInMultiplayerGoesBackToTheMenu()
    {
        Database db = Battle(0, 0, heroID.Cedric);
        host.Do("wait 3.2");
        db.multiplayer = true;
        // With multiplayer set, the app's pause command returns to the menu, clears the flag and
        // writes the save slot.
        Assert.Contains("scene: mainmenu", host.Do("pause") + host.Do("wait 1"));
        Assert.False(db.multiplayer);
        Assert.True(File.Exists(Path.Combine(save, "Slot" + db.activeSave)));

        db = Battle(0, 0, heroID.Cedric);
        host.Do("wait 3.2");
        db.multiplayer = true;
        // A lost connection in multiplayer also returns to the menu within a second.
        PhotonNetwork.Disconnect();
        Assert.Contains("scene: mainmenu", host.Do("wait 1"));
    }

    // RULES

    // A bat next to Cedric, harmless, with the given armor and deflection.
    Actor Dummy(float armor, float deflection)
    {
        Database db = Battle(0, 0, heroID.Cedric);
        // Turns off spawning so that the bat added below is the only enemy.
        db.spawningDisabled = true;
        host.Do("wait 3.2");
        Brain.addSpawn(enemyID.bat, true, A("Cedric").myTransform.position + new Vector3(1f, 0f, 0f));
        Actor bat = Spawned[0];
        bat.stats = new StatPack { maxHealth = 1000f, armor = armor, deflection = deflection };
        bat.health = 1000f;
        bat.myTarget = A("Cedric");
        Actor cedric = A("Cedric");
        // Fixed stats make the numbers below traceable: a certain crit, 10 weapon power and half
        // of the damage dealt drained back as health.
        cedric.stats = new StatPack { maxHealth = 100f, weaponPower = 10f, critChance = 100f, critPower = .5f, lifeDrain = .5f };
        cedric.health = 50f;
        cedric.targetCommand(bat);
        return bat;
    }

    [Fact]
    public void DamageIsWeaponPowerTimesCritLessArmorDeflectedByChanceAndDrainsLife()
    {
        Actor bat = Dummy(25f, 0f);
        host.Do("wait 1.25");
        // One hit takes 10 * 2 * 0.8 = 16 health with armor 25, and half of it, 8, heals Cedric
        // from 50 to 58.
        Assert.Equal(1000f - 10f * 2f * .8f, bat.health, 3);
        Assert.Equal(50f + 8f, A("Cedric").health, 3);
        bat.auras[Actor.shield].stacks = 1;
        bat.auras[Actor.shield].time = 9f;
        host.Do("wait 1.2");
        // With a shield aura the next hit takes only 8, half of the unshielded 16.
        Assert.Equal(1000f - 16f - 8f, bat.health, 3);

        bat = Dummy(0f, 100f);
        host.Do("wait 3.2");
        Assert.Equal(1000f, bat.health);
        // An effect with x above -90 has been brought out for the deflect; dead actors wait at x
        // -100 (see the next test).
        Assert.Contains(Brain.deflectEffects, e => e.myTransform.position.x > -90f);
    }

    [Fact]
    public void TheDeadLeaveTheFightAndThePoolGivesThemOutAgain()
    {
        Actor bat = Dummy(0f, 0f);
        bat.takeDamage(2000f, A("Cedric"), false);
        // A dead actor leaves use and the pull, and is parked at x -100.
        Assert.True(!bat.inUse && !bat.activePull && bat.health == 0f && bat.myTransform.position.x == -100f);
        Assert.Contains(Brain.deathEffects, e => e.myTransform.position.x > -90f);
        host.Do("wait 0.5");
        Assert.Null(A("Cedric").myTarget);
        // addSpawn takes the same bat back from the pool, at full health and at the given
        // position.
        Brain.addSpawn(enemyID.bat, false, new Vector3(2f, 0f, 0f));
        Assert.True(bat.inUse && bat.activePull && bat.health == bat.stats.maxHealth);
        Assert.Equal(new Vector3(2f, 0f, 0f), bat.myTransform.position);
    }

    [Fact]
    public void ChargesComeBackAfterTheCooldownSoonerWithSkillHaste()
    {
        Battle(0, 0, heroID.Mint);
        host.Do("wait 3.2");
        Actor mint = A("Mint");
        ActionData heal = mint.actionList.actionList[mint.specials[0]];
        host.Do("key 1");
        host.Do("key q");
        // Invariant culture keeps '.' as the decimal point in the command. Half a second before
        // the cooldown ends the charge is still 0, and 0.1 s after it ends it is back.
        host.Do("wait " + (heal.cooldown.x - .5f).ToString(System.Globalization.CultureInfo.InvariantCulture));
        Assert.Equal(0, heal.charges);
        host.Do("wait 0.6");
        Assert.Equal(1, heal.charges);
        // Skill haste of 1 halves the cooldown, so the charge returns 0.1 s after half of it.
        mint.stats.skillHaste = 1f;
        host.Do("key q");
        host.Do("wait " + (heal.cooldown.x / 2f + .1f).ToString(System.Globalization.CultureInfo.InvariantCulture));
        Assert.Equal(1, heal.charges);
    }
}
