/*
 * Keeps the game's data tables together with the player's saved progress, settings and session
 * state on one object that survives scene loads. Awake reads the save file for activeSave.
 * generateSaveString and readSave walk the same fields in the same order, so the table sizes must
 * not change between writing and reading. compileStats and compileEnemyStats sum stat packs
 * through addStats. generateQuests rebuilds each zone's quest list from boss progress, level and
 * tutorial flags, and randomizeMerchant restocks through generateItem.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class Database : MonoBehaviour
{
    // GAME DATA
    public HeroTable heroes;
    public ItemTable items;
    public ZoneTable zones;
    public EnemyTable enemies;
    public int[] xpTable;
    public int[] skillPointGainTable;
    public string[] tutorialStrings;
    public RegionEntry[] regions;
    public MusicTrack[] musicPool;
    public int talentRefundPrice;

    // PROGRESS (saved)
    public int gold;
    public int skillPoints;
    public int crystals;
    public int level;
    public int xp;
    public heroID[] activeParty;
    public itemInstance[] inventory;
    public itemInstance[] merchant;
    public int tutorialProgress;
    public bool tutorialMode;
    public bool spawningDisabled;
    public int arenaTutorial;
    public int arenaRecord;
    public int thanksForPlaying;

    // SETTINGS
    public float masterVolume;
    public float musicVolume;
    public float SFXVolume;
    public int textSpeed;
    public int UIstyle;
    public bool hideUI;
    public bool noCooldowns;
    public string playerName;
    public int activeSave;
    public int region;

    // CURRENT SESSION
    public int activeZone;
    public int activeQuest;
    public int pullCount;
    public int monsterLevel;
    public bool bossQuest;
    public bool arenaMode;
    public bool multiplayer;
    public bool announceDisconnect;
    public bool clockRunning;
    public string transferLevel;
    public string roomName;
    public int activeMusicTrack;

    // QUEST RULES
    const int questPullSlots = 4;
    const int normalQuestsPerZone = 2;
    const int pullsPerQuest = 3;
    const int arenaLevel = 12;
    const int legendaryTier = 7;
    const int levelsPerTier = 5;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // The file name is "Slot" plus activeSave, so whatever activeSave holds before Awake picks
        // the file: activeSave 2 reads Slot2. A missing file leaves the inspector values in place.
        string path = Path.Combine(Application.persistentDataPath, "Slot" + activeSave.ToString());
        if (File.Exists(path))
        {
            // readSave changes fields as it goes, so a save with too few fields or a non-number
            // field throws part way, leaving the fields read so far already loaded.
            readSave(File.ReadAllText(path));
        }
    }

    // STATS

    public StatPack compileStats(heroID whichHero)
    {
        // All heroes share the player's level: at level 5 a hero with base weapon power 10 and 2
        // per level gets 10 + 2 * 4 = 18, before gear and talents.
        HeroData hero = heroes.heroes[(int)whichHero];
        StatPack total = new StatPack();
        addStats(total, hero.baseStats, 1f);
        addStats(total, hero.statsPerLevel, level - 1);
        for (int i = 0; i < hero.equipment.Length; i++)
        {
            // Empty slots add nothing; an equipped item adds its base stats plus bonusPerRank once
            // per rank, so rank 0 gives the base alone.
            if (hero.equipment[i].id != itemID.empty)
            {
                ItemData item = items.items[(int)hero.equipment[i].id];
                addStats(total, item.baseStats, 1f);
                addStats(total, item.bonusPerRank, hero.equipment[i].rank);
            }
        }
        for (int i = 0; i < hero.talents.Length; i++)
        {
            if (hero.talents[i].active)
            {
                addStats(total, hero.talents[i].bonus, 1f);
            }
        }
        return total;
    }

    /// <summary>
    /// Enemies scale by the session's monsterLevel, not by a level of their own; at monsterLevel 1
    /// only the base stats count.
    /// </summary>
    public StatPack compileEnemyStats(int whichEnemy)
    {
        StatPack total = new StatPack();
        addStats(total, enemies.enemies[whichEnemy].stats, 1f);
        addStats(total, enemies.enemies[whichEnemy].statsPerLevel, monsterLevel - 1);
        return total;
    }

    /// <summary>
    /// Adds each listed field of add, times the factor, into total and leaves add alone; a StatPack
    /// field missing from this list never reaches compiled stats.
    /// </summary>
    static void addStats(StatPack total, StatPack add, float times)
    {
        total.weaponPower += add.weaponPower * times;
        total.abilityPower += add.abilityPower * times;
        total.armor += add.armor * times;
        total.deflection += add.deflection * times;
        total.critChance += add.critChance * times;
        total.critPower += add.critPower * times;
        total.haste += add.haste * times;
        total.skillHaste += add.skillHaste * times;
        total.regen += add.regen * times;
        total.bonusHealing += add.bonusHealing * times;
        total.noCooldownChance += add.noCooldownChance * times;
        total.lifeDrain += add.lifeDrain * times;
        total.moveSpeed += add.moveSpeed * times;
        total.bonusXP += add.bonusXP * times;
        total.bonusGold += add.bonusGold * times;
        total.maxHealth += add.maxHealth * times;
    }

    // QUESTS

    /// <summary>
    /// Zone 0 is always open and each later zone opens once the boss of the zone before it is
    /// defeated; zone 6 (the test zone of the debug key) is always open. An open zone gets its
    /// normal quests, its boss quest while the boss stands, and zone 0 the arena from level 12.
    /// Quest i is played on map i, so every quest has its own map and pin.
    /// </summary>
    public void generateQuests()
    {
        // Every zone's list is rebuilt from nothing on each call, and a closed zone ends up with
        // an empty array.
        for (int z = 0; z < zones.zones.Length; z++)
        {
            ZoneData zone = zones.zones[z];
            List<QuestData> quests = new List<QuestData>();
            if (zoneOpen(z))
            {
                int bossPull = findBossPull(zone);
                // A zone with a single map gets one normal quest, since each quest takes the map
                // of its index.
                int normalQuests = Mathf.Min(normalQuestsPerZone, zone.maps.Length);
                for (int i = 0; i < normalQuests; i++)
                {
                    // Quest i asks for level + i clamped to the zone's range: level 3 in a zone of
                    // 5 to 10 gives 5 and 5, and level 9 gives 9 and 10. The integer
                    // Random.Range(0, 5) yields 0 to 4, one of the first five questReward values.
                    QuestData quest = newQuest(quests.Count, Mathf.Clamp(level + i, zone.minLevel, zone.maxLevel), (questReward)Random.Range(0, 5));
                    // The battle tutorial plays the first zone's first pull alone.
                    for (int p = 0; p < (tutorialMode && z == 0 ? 1 : pullsPerQuest); p++)
                    {
                        // Pulls fill the first three of the four slots, and the fourth stays -1
                        // from newQuest; in the tutorial only slot 0 is set, to pull 0.
                        quest.pulls[p] = tutorialMode && z == 0 ? 0 : randomNormalPull(zone, bossPull);
                        quest.pullZones[p] = z;
                    }
                    quests.Add(quest);
                }
                if (bossPull != -1 && !zone.bossDefeated && !tutorialMode)
                {
                    QuestData quest = newQuest(quests.Count, zone.maxLevel, questReward.bossReward);
                    quest.boss = true;
                    // The boss quest plays two normal pulls and then the boss pull as its third
                    // and last.
                    for (int p = 0; p < pullsPerQuest - 1; p++)
                    {
                        quest.pulls[p] = randomNormalPull(zone, bossPull);
                        quest.pullZones[p] = z;
                    }
                    quest.pulls[pullsPerQuest - 1] = bossPull;
                    quest.pullZones[pullsPerQuest - 1] = z;
                    quests.Add(quest);
                }
                if (z == 0 && level >= arenaLevel)
                {
                    QuestData quest = newQuest(quests.Count, level, questReward.gold);
                    quest.arena = true;
                    // No -1 slot: the arena plays its pulls over and over.
                    quest.pulls = new int[pullsPerQuest];
                    quest.pullZones = new int[pullsPerQuest];
                    for (int p = 0; p < pullsPerQuest; p++)
                    {
                        // The integer range picks zones 0 to 5 and rerolls closed ones; zone 0 is
                        // always open, so the loop ends, and the arena never draws from zone 6 or
                        // later.
                        int pullZone = Random.Range(0, 6);
                        while (!zoneOpen(pullZone))
                        {
                            pullZone = Random.Range(0, 6);
                        }
                        quest.pulls[p] = randomNormalPull(zones.zones[pullZone], findBossPull(zones.zones[pullZone]));
                        quest.pullZones[p] = pullZone;
                    }
                    quests.Add(quest);
                }
            }
            zone.generatedQuests = quests.ToArray();
        }
    }

    bool zoneOpen(int whichZone)
    {
        // Zone 3, for example, opens when zones[2].bossDefeated is set.
        return whichZone == 0 || whichZone >= 6 || zones.zones[whichZone - 1].bossDefeated;
    }

    int findBossPull(ZoneData zone)
    {
        // Scans pulls in order and returns the first with any boss enemy, so in a zone with two
        // boss pulls only the earlier one counts as its boss pull.
        for (int p = 0; p < zone.pulls.Length; p++)
        {
            for (int s = 0; s < zone.pulls[p].spawnGroups.Length; s++)
            {
                for (int e = 0; e < zone.pulls[p].spawnGroups[s].enemies.Length; e++)
                {
                    if (enemies.enemies[(int)zone.pulls[p].spawnGroups[s].enemies[e]].boss)
                    {
                        return p;
                    }
                }
            }
        }
        return -1;
    }

    int randomNormalPull(ZoneData zone, int bossPull)
    {
        int pull = Random.Range(0, zone.pulls.Length);
        // Rerolls until the pick differs from bossPull, so the zone needs at least one pull
        // besides its boss pull for this loop to end; a bossPull of -1 never matches, and the
        // first roll stands.
        while (pull == bossPull)
        {
            pull = Random.Range(0, zone.pulls.Length);
        }
        return pull;
    }

    QuestData newQuest(int map, int questLevel, questReward reward)
    {
        QuestData quest = new QuestData();
        quest.map = map;
        quest.level = questLevel;
        quest.reward = reward;
        // Only the four currency rewards get a rewardAmount, and the rest, bossReward among them,
        // keep the default. zones.rewards is indexed by the questReward value, so its rows follow
        // the enum order.
        if (reward == questReward.gold || reward == questReward.skillpoints || reward == questReward.crystals || reward == questReward.xp)
        {
            quest.rewardAmount = Mathf.RoundToInt(rewardFormula(zones.rewards[(int)reward], questLevel));
        }
        // Each rewardFormula call rolls its own random factor, so an xp quest's rewardAmount and
        // its xpGain usually differ; baseGold is 16% of a separately rolled gold amount.
        quest.xpGain = Mathf.RoundToInt(rewardFormula(zones.rewards[(int)questReward.xp], questLevel));
        quest.baseGold = Mathf.RoundToInt(rewardFormula(zones.rewards[(int)questReward.gold], questLevel) * .16f);
        // All four slots start at -1, the mark of an unused slot; normal and boss quests fill only
        // the first three.
        quest.pulls = new int[questPullSlots];
        quest.pullZones = new int[questPullSlots];
        for (int p = 0; p < questPullSlots; p++)
        {
            quest.pulls[p] = -1;
            quest.pullZones[p] = -1;
        }
        return quest;
    }

    // The growth of MotherBrain's wave rewards, run up to the quest level.
    float rewardFormula(RewardData reward, int rewardLevel)
    {
        float amount = reward.rewardBase;
        // The loop runs rewardLevel - 2 times, so levels 1 and 2 give the base alone. Base 10,
        // flat 2, multiplier 1.1 at level 4: (10 + 2) * 1.1 = 13.2, then (13.2 + 2) * 1.1 = 16.72.
        for (int i = 1; i < rewardLevel - 1; i++)
        {
            amount += reward.flatBonusPerLevel;
            if (i <= 30)
            {
                amount *= reward.multiplierPerLevel;
            }
            else
            {
                // After step 30 growth turns linear, at 1.5 times the flat bonus per step in all.
                amount += reward.flatBonusPerLevel * .5f;
            }
        }
        // The float Random.Range scales the result by a factor between 1 and randomBonus.
        return amount * Random.Range(1f, reward.randomBonus);
    }

    // ITEMS

    /// <summary>
    /// Restocks the merchant: items for the party level, the legendary box after them, and the
    /// last two slots left free for what the player sells.
    /// </summary>
    public void randomizeMerchant()
    {
        // Every slot is cleared first, so a restock drops whatever was sold here before, and
        // returnPrice is reset to -1 everywhere.
        for (int i = 0; i < merchant.Length; i++)
        {
            merchant[i].id = itemID.empty;
            merchant[i].rank = 0;
            merchant[i].returnPrice = -1;
        }
        // With ten slots, slots 0 to 6 get items, slot 7 gets the legendary box and slots 8 and 9
        // stay empty; fewer than three slots would make the box index negative.
        for (int i = 0; i < merchant.Length - 3; i++)
        {
            itemInstance item = generateItem(level, false, false, 0, 0);
            merchant[i].id = item.id;
            merchant[i].rank = item.rank;
        }
        merchant[merchant.Length - 3].id = itemID.legendaryBox;
    }

    /// <summary>
    /// A random item of the tier for itemLevel (levels 1-5 tier 1, 6-10 tier 2, ... up to tier 6);
    /// a boss item is one tier higher (tier 7 is legendary). With ranks: rankChance percent of
    /// getting rank 1, then extraRankChance percent for each further rank.
    /// </summary>
    public itemInstance generateItem(int itemLevel, bool bossItem, bool withRank, int rankChance, int extraRankChance)
    {
        // Level 11 gives 1 + 10 / 5 = 3, and level 40 would give 8 and clamps to 6. Integer
        // division truncates toward zero, so level 0 still gives tier 1.
        int tier = Mathf.Clamp(1 + (itemLevel - 1) / levelsPerTier, 1, legendaryTier - 1);
        if (bossItem)
        {
            // A boss item at tier 6 becomes tier 7, the legendary tier.
            tier++;
        }
        List<int> candidates = new List<int>();
        for (int i = 0; i < items.items.Length; i++)
        {
            if (items.items[i].tier == tier && items.items[i].itemType != ItemType.cache)
            {
                candidates.Add(i);
            }
        }
        itemInstance item = new itemInstance();
        // The table index becomes the itemID, so item ids must match table positions. A tier with
        // no non-cache item leaves candidates empty, and this pick throws.
        item.id = (itemID)candidates[Random.Range(0, candidates.Count)];
        if (withRank && Random.Range(0, 100) < rankChance)
        {
            item.rank = 1;
            // Each further rank is its own roll: with rankChance 50 and extraRankChance 25, rank 2
            // or more has a chance of .5 * .25 = 12.5%.
            while (Random.Range(0, 100) < extraRankChance)
            {
                item.rank++;
            }
        }
        return item;
    }

    /// <summary>
    /// One roll over the whole item table: a legendary item, or empty when the roll hits anything
    /// else (the caller rolls again).
    /// </summary>
    public itemID generateLegendaryItem()
    {
        // With 2 legendary items in a table of 80, each call succeeds one time in 40.
        int pick = Random.Range(0, items.items.Length);
        if (items.items[pick].tier == legendaryTier && items.items[pick].itemType != ItemType.cache)
        {
            return (itemID)pick;
        }
        return itemID.empty;
    }

    // SAVE

    /// <summary>
    /// The progress as one '|'-joined line: name, currencies, level, xp, tutorial and arena
    /// state, the party, inventory and merchant (id|rank each), every hero (unlocked, talent
    /// points, 20 talents, 4 gear id|rank) and every zone's bossDefeated.
    /// </summary>
    public string generateSaveString(string thePlayerName)
    {
        List<string> f = new List<string>();
        // The name comes from the argument, not the playerName field. A '|' inside it would split
        // into extra fields on reading and shift every later field.
        f.Add(thePlayerName);
        f.Add(gold.ToString());
        f.Add(skillPoints.ToString());
        f.Add(crystals.ToString());
        f.Add(level.ToString());
        f.Add(xp.ToString());
        f.Add(tutorialProgress.ToString());
        // Flags are written as "1" or "0", and readSave treats only "1" as true.
        f.Add(tutorialMode ? "1" : "0");
        f.Add(spawningDisabled ? "1" : "0");
        f.Add(arenaTutorial.ToString());
        f.Add(arenaRecord.ToString());
        f.Add(thanksForPlaying.ToString());
        for (int i = 0; i < activeParty.Length; i++)
        {
            f.Add(((int)activeParty[i]).ToString());
        }
        addItems(f, inventory);
        // Only id and rank are saved, so merchant returnPrice values are not kept.
        addItems(f, merchant);
        for (int h = 0; h < heroes.heroes.Length; h++)
        {
            f.Add(heroes.heroes[h].unlocked ? "1" : "0");
            f.Add(heroes.heroes[h].talentPoints.ToString());
            for (int t = 0; t < heroes.heroes[h].talents.Length; t++)
            {
                f.Add(heroes.heroes[h].talents[t].active ? "1" : "0");
            }
            addItems(f, heroes.heroes[h].equipment);
        }
        for (int z = 0; z < zones.zones.Length; z++)
        {
            f.Add(zones.zones[z].bossDefeated ? "1" : "0");
        }
        return string.Join("|", f);
    }

    static void addItems(List<string> f, itemInstance[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            f.Add(((int)list[i].id).ToString());
            f.Add(list[i].rank.ToString());
        }
    }

    public void writeSave(string slot, string text)
    {
        // Creating the directory is harmless when it already exists, and the file is then
        // overwritten whole. Awake reads the name "Slot" + activeSave, so only a slot written
        // under that name loads next time.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(Path.Combine(Application.persistentDataPath, slot), text);
    }

    /// <summary>
    /// Reads fields in the exact order generateSaveString writes them, so reordering or adding a
    /// field on one side only shifts everything after it. Settings and session fields are not part
    /// of the save.
    /// </summary>
    void readSave(string text)
    {
        string[] f = text.Split('|');
        int n = 0;
        playerName = f[n++];
        gold = int.Parse(f[n++]);
        skillPoints = int.Parse(f[n++]);
        crystals = int.Parse(f[n++]);
        level = int.Parse(f[n++]);
        xp = int.Parse(f[n++]);
        tutorialProgress = int.Parse(f[n++]);
        tutorialMode = f[n++] == "1";
        spawningDisabled = f[n++] == "1";
        arenaTutorial = int.Parse(f[n++]);
        arenaRecord = int.Parse(f[n++]);
        thanksForPlaying = int.Parse(f[n++]);
        for (int i = 0; i < activeParty.Length; i++)
        {
            activeParty[i] = (heroID)int.Parse(f[n++]);
        }
        n = readItems(f, n, inventory);
        n = readItems(f, n, merchant);
        for (int h = 0; h < heroes.heroes.Length; h++)
        {
            heroes.heroes[h].unlocked = f[n++] == "1";
            heroes.heroes[h].talentPoints = int.Parse(f[n++]);
            for (int t = 0; t < heroes.heroes[h].talents.Length; t++)
            {
                heroes.heroes[h].talents[t].active = f[n++] == "1";
            }
            n = readItems(f, n, heroes.heroes[h].equipment);
        }
        for (int z = 0; z < zones.zones.Length; z++)
        {
            zones.zones[z].bossDefeated = f[n++] == "1";
        }
    }

    /// <summary>
    /// Returns the index just past the pairs it read, which each caller carries into the next read.
    /// </summary>
    static int readItems(string[] f, int n, itemInstance[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            list[i].id = (itemID)int.Parse(f[n++]);
            list[i].rank = int.Parse(f[n++]);
        }
        return n;
    }
}
