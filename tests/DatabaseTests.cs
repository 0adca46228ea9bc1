/*
 * Exercises the Database component loaded from the DATABASE resource: hero and enemy stat
 * compilation, quest generation per zone, merchant stocking, item generation by level, and a save
 * round trip. Start resets Player, points persistentDataPath at a temporary folder owned by this
 * instance, and seeds Random before it instantiates the prefab, so random rolls repeat for a given
 * seed. Because the folder stays the same, a second Start in the same test reads back the save the
 * first one wrote. Dispose resets Player again and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The DATABASE object as the scenes use it: stats, quests, merchant, items and the save.
public class DatabaseTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for every Fact, so each test gets its own folder and never
    /// sees another test's Slot0.
    /// </summary>
    readonly string saveDir = Path.Combine(Path.GetTempPath(), "dbtest-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The order matters: Player.Reset and the save path must be set before Instantiate, because
    /// the save test expects the new Database to have read Slot0 by the time Start returns.
    /// </summary>
    Database Start(int seed = 1)
    {
        Player.Reset();
        Application.persistentDataPath = saveDir;
        UnityEngine.Random.InitState(seed);
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("DATABASE"));
        return go.GetComponent<Database>();
    }

    /// <summary>
    /// The recursive delete removes Slot0 and anything else written there; the existence check
    /// covers tests that never saved.
    /// </summary>
    public void Dispose()
    {
        Player.Reset();
        if (Directory.Exists(saveDir))
        {
            Directory.Delete(saveDir, true);
        }
    }

    [Fact]
    public void CompileStatsAddsLevelGearWithRanksAndActiveTalents()
    {
        Database db = Start();
        HeroData cedric = db.heroes.heroes[(int)heroID.Cedric];
        // Level 5 is four level-ups over the base, hence the factor 4 below. Rank 2 adds the
        // sword's per-rank bonus twice; rank 1 adds the plate's once.
        db.level = 5;
        cedric.equipment[0].id = itemID.sword3;
        cedric.equipment[0].rank = 2;
        cedric.equipment[1].id = itemID.plate2;
        cedric.equipment[1].rank = 1;
        cedric.talents[0].active = true;
        ItemData sword = db.items.items[(int)itemID.sword3];
        ItemData plate = db.items.items[(int)itemID.plate2];

        StatPack s = db.compileStats(heroID.Cedric);

        // Weapon power = base + 4 × per-level + sword base + 2 × sword per-rank + talent 0 bonus.
        // It is compared to 3 decimal places because the stats are floats.
        Assert.Equal(cedric.baseStats.weaponPower + 4 * cedric.statsPerLevel.weaponPower + sword.baseStats.weaponPower
            + 2 * sword.bonusPerRank.weaponPower + cedric.talents[0].bonus.weaponPower, s.weaponPower, 3);
        Assert.Equal(cedric.baseStats.armor + 4 * cedric.statsPerLevel.armor + plate.baseStats.armor + plate.bonusPerRank.armor, s.armor, 3);
        Assert.Equal(cedric.baseStats.maxHealth + 4 * cedric.statsPerLevel.maxHealth + plate.baseStats.maxHealth + plate.bonusPerRank.maxHealth, s.maxHealth, 3);
        // This guards the unlearn check below: with a zero bonus, that check would pass whether or
        // not the talent counts.
        Assert.True(cedric.talents[0].bonus.weaponPower > 0f);

        // unlearning the talent takes its bonus away again
        cedric.talents[0].active = false;
        Assert.Equal(s.weaponPower - cedric.talents[0].bonus.weaponPower, db.compileStats(heroID.Cedric).weaponPower, 3);

        // enemies: the same per-level growth that advanceArenaWave adds
        db.monsterLevel = 7;
        EnemyData bat = db.enemies.enemies[(int)enemyID.bat];
        // Monster level 7 gives six steps of statsPerLevel over the bat's base health.
        Assert.Equal(bat.stats.maxHealth + 6 * bat.statsPerLevel.maxHealth, db.compileEnemyStats((int)enemyID.bat).maxHealth, 3);
    }

    /// <summary>
    /// Returns the index of the first -1 in a quest's pulls, which equals the number of real pulls,
    /// since the test checks that pulls fill from the front. It returns -1 when no slot is padding.
    /// </summary>
    static int firstFree(QuestData q)
    {
        return Array.IndexOf(q.pulls, -1);
    }

    [Fact]
    public void QuestsArePinnedPaddedAndFollowTheBosses()
    {
        Database db = Start();
        // The first call runs with tutorialMode still true, as a new game starts.
        db.generateQuests();
        ZoneData[] zones = db.zones.zones;

        // the new game's battle tutorial: zone 0's first pull alone, and no boss yet
        Assert.Equal(2, zones[0].generatedQuests.Length);
        // Pull entries are pull indices within the zone, so 0 followed by -1 padding means each
        // tutorial quest has a single pull.
        Assert.All(zones[0].generatedQuests, q => Assert.Equal(new[] { 0, -1, -1, -1 }, q.pulls));
        db.tutorialMode = false;
        db.generateQuests();

        // past the tutorial: zone 0 (two quests and its boss), the test zone 6, nothing else open
        Assert.Equal(3, zones[0].generatedQuests.Length);
        for (int z = 1; z < 6; z++)
        {
            Assert.Empty(zones[z].generatedQuests);
        }
        Assert.Single(zones[6].generatedQuests);
        // Zone 6 gets one quest with three real pulls.
        Assert.Equal(3, firstFree(zones[6].generatedQuests[0]));

        QuestData boss = zones[0].generatedQuests[2];
        Assert.True(boss.boss);
        Assert.Equal(questReward.bossReward, boss.reward);
        Assert.Equal(zones[0].maxLevel, boss.level);
        // The boss pull is the last real one, at firstFree - 1 (for example index 2 when three
        // pulls are set), and its first spawn group must lead with ratKing.
        int bossPull = boss.pulls[firstFree(boss) - 1];
        Assert.Equal(enemyID.ratKing, zones[0].pulls[bossPull].spawnGroups[0].enemies[0]);

        // every quest: pulls of its own zone, then -1 padding; a level; rewards from the formula
        foreach (QuestData q in zones[0].generatedQuests)
        {
            Assert.Equal(3, firstFree(q));
            for (int p = 0; p < q.pulls.Length; p++)
            {
                // pullZones runs parallel to pulls: zone 0 for the three real pulls and -1 for the
                // padding.
                Assert.Equal(p < 3 ? 0 : -1, q.pullZones[p]);
                Assert.Equal(p < 3, q.pulls[p] != -1);
            }
            Assert.True(q.level >= 1 && q.xpGain > 0 && q.baseGold > 0);
            // Item and boss rewards carry no amount; every other reward type has a nonzero
            // rewardAmount.
            Assert.Equal(q.reward == questReward.item || q.reward == questReward.bossReward, q.rewardAmount == 0);
        }

        // the boss falls: its quest goes, the next zone opens; from level 12 the arena joins zone 0
        zones[0].bossDefeated = true;
        // Zone 0's defeated boss opens zone 1 with three quests and leaves zone 2 closed; level 12
        // adds the arena to zone 0.
        db.level = 12;
        db.generateQuests();
        Assert.Equal(3, zones[1].generatedQuests.Length);
        Assert.Empty(zones[2].generatedQuests);
        QuestData arena = zones[0].generatedQuests[2];
        Assert.True(arena.arena);
        Assert.False(arena.boss);
        Assert.Equal(12, arena.level);
        // The arena quest fills every pull slot, so no -1 remains, and its pulls may come from
        // zone 0 or zone 1.
        Assert.Equal(-1, firstFree(arena));
        Assert.All(arena.pullZones, z => Assert.InRange(z, 0, 1));

        // every quest on its own map, and every map on its own pin
        HashSet<int> pins = new HashSet<int>();
        for (int z = 0; z < 6; z++)
        {
            for (int i = 0; i < zones[z].generatedQuests.Length; i++)
            {
                // HashSet.Add returns false on a repeat, so two quests sharing a pin fail here.
                // The count is 6: three quests in zone 0 and three in zone 1, with zone 6 left out
                // of the loop.
                Assert.True(pins.Add(zones[z].maps[zones[z].generatedQuests[i].map].questPin));
            }
        }
        Assert.Equal(6, pins.Count);
    }

    [Fact]
    public void MerchantIsStockedForThePartyLevelWithTheLegendaryBox()
    {
        Database db = Start();
        db.level = 12;
        // A return price is set first so the loop can show that randomizeMerchant resets every
        // slot to -1.
        db.merchant[0].returnPrice = 55;
        db.randomizeMerchant();

        int boxes = 0, items = 0;
        foreach (itemInstance m in db.merchant)
        {
            Assert.Equal(-1, m.returnPrice);
            if (m.id == itemID.legendaryBox)
            {
                boxes++;
            }
            else if (m.id != itemID.empty)
            {
                items++;
                // At party level 12, every regular item is tier 3, matching generateItem(12, ...)
                // in the next test.
                Assert.Equal(3, db.items.items[(int)m.id].tier);
            }
        }
        Assert.Equal(1, boxes);
        // One slot holds the box and this many hold items, which leaves exactly two slots empty.
        Assert.Equal(db.merchant.Length - 3, items);
    }

    [Fact]
    public void ItemsAreGeneratedForTheirLevel()
    {
        Database db = Start();
        // The loop runs fifty rounds because generation is random. The tier follows the level (1 →
        // 1, 12 → 3, 30 → 6), and true as the second argument lifts level 30 to tier 7.
        for (int i = 0; i < 50; i++)
        {
            Assert.Equal(1, db.items.items[(int)db.generateItem(1, false, true, 30, 50).id].tier);
            Assert.Equal(3, db.items.items[(int)db.generateItem(12, false, true, 30, 50).id].tier);
            Assert.Equal(6, db.items.items[(int)db.generateItem(30, false, true, 30, 50).id].tier);
            Assert.Equal(7, db.items.items[(int)db.generateItem(30, true, true, 40, 55).id].tier);
            // With the third argument false, rank stays 0 even with both later arguments at 100;
            // with it true and the last argument 0, rank is 1.
            Assert.Equal(0, db.generateItem(12, false, false, 100, 100).rank);
            Assert.Equal(1, db.generateItem(12, false, true, 100, 0).rank);
        }

        itemID legendary = itemID.empty;
        // generateLegendaryItem can return empty, so the loop retries until a real item comes
        // back.
        while (legendary == itemID.empty)
        {
            legendary = db.generateLegendaryItem();
        }
        Assert.Equal(7, db.items.items[(int)legendary].tier);
        Assert.NotEqual(ItemType.cache, db.items.items[(int)legendary].itemType);
    }

    [Fact]
    public void SaveIsWrittenAndReadBackWhenTheDatabaseStarts()
    {
        Database db = Start();
        Assert.True(db.tutorialMode);
        Assert.Equal(heroID.Mint, db.activeParty[0]);

        db.gold = 1234;
        db.crystals = 56;
        db.skillPoints = 7;
        db.level = 9;
        db.xp = 88;
        db.tutorialProgress = 202;
        db.tutorialMode = false;
        db.arenaRecord = 14;
        db.activeParty = new heroID[] { heroID.Cedric, heroID.Lyra, heroID.Mint, heroID.empty };
        db.inventory[3].id = itemID.ring4;
        db.inventory[3].rank = 6;
        db.merchant[1].id = itemID.axe2;
        db.heroes.heroes[(int)heroID.Lyra].unlocked = true;
        db.heroes.heroes[(int)heroID.Lyra].talentPoints = 2;
        db.heroes.heroes[(int)heroID.Lyra].talents[19].active = true;
        db.heroes.heroes[(int)heroID.Lyra].equipment[2].id = itemID.boots3;
        db.heroes.heroes[(int)heroID.Lyra].equipment[2].rank = 2;
        db.zones.zones[1].bossDefeated = true;
        // The slot name is "Slot" plus activeSave, which must be 0 on a new game for the Slot0
        // file checked next to exist.
        db.writeSave("Slot" + db.activeSave, db.generateSaveString("艾伦"));
        Assert.True(File.Exists(Path.Combine(saveDir, "Slot0")));

        // A fresh Database starts on the same folder and loads what was just written.
        Database back = Start();
        Assert.Equal("艾伦", back.playerName);
        Assert.Equal(new[] { 1234, 56, 7, 9, 88, 202, 14 }, new[] { back.gold, back.crystals, back.skillPoints, back.level, back.xp, back.tutorialProgress, back.arenaRecord });
        Assert.False(back.tutorialMode);
        Assert.Equal(new[] { heroID.Cedric, heroID.Lyra, heroID.Mint, heroID.empty }, back.activeParty);
        Assert.Equal(itemID.ring4, back.inventory[3].id);
        Assert.Equal(6, back.inventory[3].rank);
        Assert.Equal(itemID.axe2, back.merchant[1].id);
        HeroData lyra = back.heroes.heroes[(int)heroID.Lyra];
        Assert.True(lyra.unlocked && lyra.talents[19].active && !lyra.talents[18].active);
        Assert.Equal(2, lyra.talentPoints);
        // Lyra's weapon was never set by the test, yet it comes back as bow1.
        Assert.Equal(itemID.bow1, lyra.equipment[0].id);
        Assert.Equal(itemID.boots3, lyra.equipment[2].id);
        Assert.Equal(2, lyra.equipment[2].rank);
        Assert.True(back.zones.zones[1].bossDefeated && !back.zones.zones[2].bossDefeated);
        // Both objects must produce the same save string, so every saved field round-trips, not
        // only the ones asserted above.
        Assert.Equal(db.generateSaveString("艾伦"), back.generateSaveString("艾伦"));
    }
}
