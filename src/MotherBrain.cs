/*
 * Runs one battle scene. Awake tunes Photon send rates and spawns the local party, and on the
 * master client it also spawns pooled hidden enemies and the map. Update waits until the ReadyUp
 * count reaches the player count and a short countdown ends. After that, each frame turns touch or
 * mouse drags into hero commands, lets the master step enemy pulls and detect a wipe, and advances
 * the tutorial script. Timed step counters play the victory, defeat and arena wave-reward
 * sequences. Shared state sits in actorList (heroes, then hero minions, then the rest) and in DB,
 * and outcomes all clients must share travel as RPCs to all.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.PostProcessing;

/// <summary>
/// Derives from Photon.MonoBehaviour so photonView is available to the [PunRPC] methods below. An
/// RPC sent through it runs this same component's method on each client in the room, which is how
/// spawns, wave advances, victory, defeat and the music choice stay in step.
/// </summary>
public class MotherBrain : Photon.MonoBehaviour
{
    /// <summary>
    /// Post-processing profile whose bloom intensity timeDilation drives from bloomPercentage. The
    /// bloom settings are copied out, changed and assigned back, the pattern this struct-valued
    /// property needs for a change to stick.
    /// </summary>
    public PostProcessingProfile ppProfile;
    /// <summary>
    /// Parent of the pull progress dots. Awake moves it to a fixed local position when DB.UIstyle
    /// is 1 and leaves it where the scene put it otherwise.
    /// </summary>
    public Transform progressDotGroup;
    /// <summary>
    /// Frames for actorList slots 0 to 3. Awake gives each one a back reference to this component,
    /// buildHeroList links or hides them, and victoryRPC and defeatRPC hide them all.
    /// </summary>
    public PartyFrame[] partyFrames;

    /// <summary>
    /// Played at step 21 of the arena end sequence, and only when weSetArenaRecord was set by
    /// advanceArenaWave during this run.
    /// </summary>
    public Effect newRecordEffect;
    public Transform wavesClearedGroup;
    /// <summary>
    /// Paired text meshes. Index 0 is written and index 1 copies its text; the other two-element
    /// text arrays here use the same main-plus-copy pairing.
    /// </summary>
    public TextMesh[] wavesClearedText;
    /// <summary>
    /// Three pairs for the arena totals: 0/1 gold, 2/3 crystals, 4/5 skill points. Each pair is
    /// centred through the matching entry of arenaTotalTextBounds and arenaTotalsTextCentering at
    /// step 8 of the arena path.
    /// </summary>
    public TextMesh[] arenaTotalsText;
    public MeshRenderer[] arenaTotalTextBounds;
    public Transform[] arenaTotalsTextCentering;
    public Transform arenaTotalsGroup;

    /// <summary>
    /// Arena wave counter. Awake parks it at y 100 outside arena mode and otherwise places it at
    /// the top centre of the view.
    /// </summary>
    public Transform waveGroup;
    /// <summary>
    /// Mesh 0 is the left part and mesh 1 the right part that UpdateWaveCount places after it,
    /// scales up to 1.7, and UIAnimation shrinks back to 1.
    /// </summary>
    public MeshRenderer[] waveMeshes;
    public Transform[] waveTransforms;
    public TextMesh waveText;
    /// <summary>
    /// Range value exposed to the inspector, with a default of 2.
    /// </summary>
    public float autoTargetRange = 2f;

    /// <summary>
    /// One dot per pull. Awake fills entries 1 to DB.pullCount - 1 by cloning, so the serialized
    /// array must be at least DB.pullCount long, and progressBarSequence indexes it by pull number.
    /// </summary>
    public ProgressDot[] progressDots;
    /// <summary>
    /// Controllable heroes in buildHeroList order, read by the 1 to 4 keys in PCInput. Only keys 2
    /// to 4 check their slot for null.
    /// </summary>
    public Actor[] heroQuickSelect;
    /// <summary>
    /// Seconds between all players being ready and the battle starting. Update counts it down, then
    /// pins it at 0, which is the state the rest of Update tests for; in offline mode it ends on
    /// the first ready frame.
    /// </summary>
    public float shortCountdown = 2f;
    float battleEndDelay = .01f;
    /// <summary>
    /// Seconds before this client sends its single ReadyUp RPC to all players. Once it reaches 0 it
    /// stays there, so the broadcast happens only once; offline it fires on the first frame.
    /// </summary>
    float readyBroadcastDelay = 1f;
    /// <summary>
    /// Played by DefeatSequence at step 1, centred above the board.
    /// </summary>
    public Effect DefeatEffect;
    /// <summary>
    /// Level-up notice. The level-up steps show it by moving it to a local position, and
    /// UIAnimation hides it again by moving it to y 50 once levelUpSkillGainTimer expires.
    /// </summary>
    public Transform levelUpSkillGroup;
    public Transform levelUpSkillCenter;
    public TextMesh[] levelUpSkillText;
    public MeshRenderer levelUpSkillTextBound;
    /// <summary>
    /// Item reward card parts. Their alpha follows itemText through the fade in UIAnimation and is
    /// reset to full by VictorySequence step 8 and WaveRewardSequence step 1.
    /// </summary>
    public SpriteRenderer itemBackground;
    public SpriteRenderer itemBorder;
    public SpriteRenderer itemIcon;
    public TextMesh[] itemTextTitle;
    public TextMesh[] itemText;
    public Transform itemGainGroup;
    /// <summary>
    /// Scaled toward its resting size by UIAnimation from victory step 8 on. The XP-reward branch
    /// sets a larger start scale so it visibly settles.
    /// </summary>
    public Transform bonusXPText;
    public TextMesh[] bonuxXPFade;
    /// <summary>
    /// Shared by the end-of-quest gold display, the victory reward display and the arena wave
    /// rewards; it is parked at y 100 between uses.
    /// </summary>
    public Transform currencyGainGroup;
    /// <summary>
    /// Bounds of the currency amount text. Half its world max x is how far currencyTextCentering is
    /// shifted left after each new amount is written.
    /// </summary>
    public MeshRenderer currencyGainTextBounds;
    public Transform currencyTextCentering;
    public TextMesh[] currencyGainText;
    public TextMesh[] currencyGainTitle;
    public SpriteRenderer[] currencyGainIcon;
    /// <summary>
    /// Gold uses icons 0 and 3, skill points 1 and 4, and crystals 2 and 5, following how the
    /// reward branches assign them to currencyGainIcon[0] and [1].
    /// </summary>
    public Sprite[] currencyIcons;
    public Effect VictoryEffect;
    /// <summary>
    /// Entry 2 is disabled while the bar is not gaining and enabled while the white gain bar shows.
    /// All entries lose 2 alpha per second once hideXPBar is set, and the party-level and XP texts
    /// copy entry 0's alpha.
    /// </summary>
    public SpriteRenderer[] xpBarFade;
    public Transform xpFrame;
    /// <summary>
    /// xpBar shows stored progress and xpBarWhite the target after the gain. From victory step 4
    /// on, UIAnimation lerps xpBar's scale toward xpBarWhite's, which animates the fill. A level-up
    /// zeroes xpBar so it refills toward the new target.
    /// </summary>
    public Transform xpBar;
    public Transform xpBarWhite;
    public Transform xpGainDisplay;
    public TextMesh[] xpGainText;
    public TextMesh[] partyLevelText;
    /// <summary>
    /// One collider per ability button. selectHero enables only the first coreSkillsAvailable of
    /// them, so locked slots cannot be hit by the UI raycast.
    /// </summary>
    public Collider[] abilityColliders;
    /// <summary>
    /// Camera parent. Awake may offset it for wide screens, and cameraAnimation slides it back to
    /// the origin once centerCamera is set.
    /// </summary>
    public Transform cameraRoot;
    /// <summary>
    /// Map of this battle. The master gets it from its own spawn in Awake and other clients find it
    /// by tag when the countdown ends. timeDilation dims it, and clearNetObjects destroys it on the
    /// master.
    /// </summary>
    public Background activeBackground;
    public Animator cameraShaker;
    /// <summary>
    /// One scrolling light per ability slot. UIAnimation switches all three off each frame and
    /// re-enables only the selected hero's queued special.
    /// </summary>
    public Renderer[] chaserLights;
    /// <summary>
    /// Per ability slot: button transforms scaled for show, hide and press pops; renderers for
    /// icons; flash sprites faded in UIAnimation; and shades whose y scale tracks remaining
    /// cooldown.
    /// </summary>
    public Transform[] abilityButtons;
    public SpriteRenderer[] abilityButtonRenderers;
    public SpriteRenderer[] abilityFlash;
    public Transform[] abilityShades;
    /// <summary>
    /// Editor-only slow motion toggled by DebugTools; while set, timeDilation holds Time.timeScale
    /// at 0.1 unless a single-player pause overrides it.
    /// </summary>
    bool slowmo;

    /// <summary>
    /// World points at the top corners of the view, set in Awake from the viewport at depth 2.
    /// </summary>
    public Transform topLeftCorner;
    public Transform topRightCorner;

    /// <summary>
    /// Shared game state from the object named DATABASE: quest layout, party, currencies, tutorial
    /// progress and save data are all read and written through it. When that lookup fails, the
    /// serialized reference is kept.
    /// </summary>
    public Database DB;
    /// <summary>
    /// Hero the ability buttons and q/w/e keys act on. It is cleared when it dies, when a defeat
    /// starts, and at battle end.
    /// </summary>
    public Actor selectedHero;
    /// <summary>
    /// Pixel distance a touch must travel before it becomes a drag: 3% of screen width, for example
    /// 57.6 px on a 1920 px wide screen.
    /// </summary>
    float draggingThreshold;

    /// <summary>
    /// Play-area limits used to clamp ground targets and to place spawns: 0 is the upper z, 1 the
    /// lower z, 2 the right x and 3 the left x.
    /// </summary>
    public Transform[] borders;
    public GameObject healthbarPrefab;
    /// <summary>
    /// Raycast layers, tried in a fixed order by playerInput: UI first, then heroes on touch-down,
    /// then enemies, allies and ground while dragging.
    /// </summary>
    public LayerMask UImask;
    public LayerMask controllableHeroes;
    public LayerMask allyMask;
    public LayerMask enemyMask;
    public LayerMask groundMask;

    public Camera cameraLens;
    /// <summary>
    /// Per-finger drag state indexed by touch fingerId, so the array must be longer than the
    /// highest fingerId the device reports. Mouse input always uses slot 0.
    /// </summary>
    public FingerInfo[] fingerInfo;
    /// <summary>
    /// Scratch raycast result and ray shared by the input methods; they are overwritten on each
    /// cast, so nothing reads them across frames.
    /// </summary>
    RaycastHit hit;
    Ray ray;

    TutorialDialog tutorialDialog;
    /// <summary>
    /// Four target circles for the movement lesson, created in Awake only in tutorial mode, as are
    /// the two pointer fingers below.
    /// </summary>
    public Effect[] tutorialCircles;
    public Finger[] tutorialFingers;

    /// <summary>
    /// Scratch actor reference reused within one playerInput pass.
    /// </summary>
    Actor tempActor;
    /// <summary>
    /// Set once by waitForReadySignal; until then Update only waits and runs the shared animations.
    /// </summary>
    public bool allPlayersReady;
    /// <summary>
    /// Index into the generated quest's pulls and into that pull's spawnGroups. Both return to 0 as
    /// each pull is finished, and currentPull wraps to 0 in arena mode.
    /// </summary>
    int currentPull, currentSpawnGroup;
    /// <summary>
    /// pullTime counts seconds since the current pull began and is compared with each group's
    /// timeDelay. pullTimeBuffer needs 0.08 s with no living pull actor before the pull can end,
    /// and it refills whenever one is found alive.
    /// </summary>
    float pullTime, pullTimeBuffer = .08f;
    /// <summary>
    /// Set when the countdown ends so cameraAnimation eases the camera root to the origin.
    /// </summary>
    bool centerCamera;
    /// <summary>
    /// Blocks playerInput and PCInput. Set during tutorial dialog and for the whole victory or
    /// defeat sequence.
    /// </summary>
    bool killInput;
    /// <summary>
    /// Set on a party wipe or a defeat RPC. It stops further spawning and stops a second wipe check
    /// from starting a second ending.
    /// </summary>
    bool defeatStarted;
    /// <summary>
    /// Edge detector shared by the pause menu and the tutorial, so a held press counts as one tap;
    /// cleared when no touch or button is down.
    /// </summary>
    bool fingerAlreadyDown;
    /// <summary>
    /// Reused by several tutorial stages as a stopwatch, each reset when its stage starts.
    /// </summary>
    float tutorialTimer;
    /// <summary>
    /// Tutorial gates: the script turns these back on step by step as each lesson unlocks
    /// selection, ally targeting, proximity aggro and auto attacks.
    /// </summary>
    bool selectionDisabled;
    bool targetAlliesDisabled;
    public bool proximityAggroDisabled;
    public bool autoAttacksDisabled;
    /// <summary>
    /// Seconds before SpawnEnemies may act: 3 s at battle start, 1 to 2.5 s between pulls, and
    /// forced to 0 by the tutorial.
    /// </summary>
    float spawnDelay = 3f;
    /// <summary>
    /// Bloom strength from 0 upward. timeDilation lowers it by 1.15 per second and writes 20 times
    /// it as the bloom intensity.
    /// </summary>
    public float bloomPercentage;
    /// <summary>
    /// Set at the end of the victory sequence to fade the XP bar.
    /// </summary>
    bool hideXPBar;
    /// <summary>
    /// Set by advanceArenaWave so UIAnimation fades the old number out before showing the new one.
    /// </summary>
    bool fadeWaveCounter;

    // REWARDS
    int victoryRewardType;
    /// <summary>
    /// Holds a currency amount, or for item rewards the item id cast to int once victoryRPC has
    /// generated the item.
    /// </summary>
    int victoryRewardAmount;
    /// <summary>
    /// Arrives as -1 and is replaced by the generated item's rank, plus 1 for boss rewards; a value
    /// above 0 adds a +rank suffix and a border colour.
    /// </summary>
    int victoryEnchant;
    /// <summary>
    /// Quest XP before bonuses. Victory step 4 replaces it with the multiplied amount.
    /// </summary>
    int victoryXP;
    int victoryBaseGold;
    /// <summary>
    /// Current step of VictorySequence. 0 means not running; 20 and 21 are the arena branch, and 50
    /// and 51 are the XP-reward branch.
    /// </summary>
    int victoryStep;

    // DEFEAT
    int defeatStep;
    /// <summary>
    /// Seconds since the sequence started. Step thresholds are absolute times, so the level-up
    /// loops rewind these to replay a step.
    /// </summary>
    float victorySequenceTime, defeatSequenceTime;
    /// <summary>
    /// Shared by VictorySequence and WaveRewardSequence; while set, UIAnimation fades the currency
    /// and item cards at 2 alpha per second.
    /// </summary>
    bool fadeCurrencyDisplay;

    // ARENA
    int arenaWave = 1;
    /// <summary>
    /// Enemy level used for wave reward scaling. It starts at 15 and grows by each wave's
    /// levelsGained in advanceArenaWave.
    /// </summary>
    int arenaMobLevel = 15;
    /// <summary>
    /// Unrounded sum of wave XP. arenaVictoryStart rounds it into the arena's final XP award.
    /// </summary>
    float totalArenaXP;

    // BARS
    float progressBarSequenceTime;
    /// <summary>
    /// State of the pull progress animation started by progressBarShow: which pull to highlight,
    /// how far along it is, and its timer.
    /// </summary>
    bool progressBarSequenceActive;
    int progressBarSequencePull;
    int progressBarSequenceStep;

    // PEOPLE
    public int readyPlayers;
    /// <summary>
    /// Count of heroes and hero minions at the front of actorList after buildHeroList. The spawn
    /// code picks random targets from indices below it.
    /// </summary>
    public int highestHeroOrMinion;
    /// <summary>
    /// All tagged actors in the fixed order heroes, hero minions, others. Slots 0 to 3 are treated
    /// as the party by the wipe check, the bonus loops and the victory walk.
    /// </summary>
    public Actor[] actorList;
    public Transform[] startPositions;
    /// <summary>
    /// Walk-to spots for actorList slots 0 to 3 at victory step 1; step 10 sends the heroes 30
    /// units right of them.
    /// </summary>
    public Vector3[] victoryPositions;

    // TIME SAVER
    float forceActorListRebuild;

    // AUDIO
    public bool fade;
    /// <summary>
    /// Full-screen black quad. faderAnimation turns it on and ramps its alpha toward 1 while fade
    /// is set, then back down and off.
    /// </summary>
    public Renderer fader;
    public AudioSource music;
    public AudioSource[] speakers;
    /// <summary>
    /// Round-robin index into speakers, so up to speakers.Length one-shots can overlap before a
    /// speaker is reused.
    /// </summary>
    int nextSpeaker;
    public SoundMachine globalSounds;

    // VISUALS
    public Effect[] deathEffects;
    public Effect selectionEffect;
    public Effect selectionEffectAttack;
    public Effect selectionEffectHeal;

    // OTHER
    float delayedVictory;
    /// <summary>
    /// Set in advanceArenaWave when a cleared wave beats the stored record, and read at step 21 to
    /// play the record effect.
    /// </summary>
    bool weSetArenaRecord;
    /// <summary>
    /// Set by victoryRPC the first time the boss of zone 4 falls; step 13 then sends the player to
    /// the thanks scene instead of the main menu.
    /// </summary>
    bool thanksForPlayingScene;
    /// <summary>
    /// Actor most recently placed by executeSpawn on this client. Tutorial stages read its health
    /// and point the finger at it.
    /// </summary>
    Actor lastSpawnedEnemy;
    /// <summary>
    /// Seconds the level-up notice stays visible before UIAnimation parks it.
    /// </summary>
    float levelUpSkillGainTimer;

    // PAUSE MENU
    bool pauseActive;
    /// <summary>
    /// Pause overlay, moved into view when opened and parked at y 100 when closed.
    /// </summary>
    public Transform pauseMenuGroup;

    // WAVE REWARDS
    int waveRewardStep;
    /// <summary>
    /// Timer and step of WaveRewardSequence, plus the arena totals shown at the end of the run.
    /// </summary>
    float waveRewardSequenceTime;
    int totalArenaGold;
    int totalArenaSkills;
    int totalArenaCrystals;



    // sprites
    public Sprite lineSprite;
    public Sprite enemyLineSprite;
    public Sprite allyLineSprite;
    public Sprite dotSprite;
    public Sprite enemyDotSprite;

    // effects
    public Effect[] deflectEffects;
    public int nextDeflectEffect;
    /// <summary>
    /// Touch slot data. state 0 is idle, 1 means touched but not yet moved past draggingThreshold,
    /// and 2 means dragging toward a ground point or an actor.
    /// </summary>
    [Serializable]
    public class FingerInfo
    {
        /// <summary>
        /// Screen-space pixel positions: where the touch landed and where it is now; their distance
        /// decides the switch to dragging.
        /// </summary>
        public Vector2 currentPosition, contactPosition;
        public int state;
        /// <summary>
        /// Cleared at the start of each playerInput pass and set by any touch seen in it. A slot
        /// left false while in state 1 or 2 is treated as released.
        /// </summary>
        public bool activeThisFrame;
        /// <summary>
        /// contactActor is the hero the drag started on; releaseActor is the enemy or ally under
        /// the finger while dragging, null when the target is ground.
        /// </summary>
        public Actor contactActor, releaseActor;
        /// <summary>
        /// Ground point on y 0, clamped to borders, that becomes the move command on release.
        /// </summary>
        public Vector3 releasePosition;
        public Transform myLine;
        public SpriteRenderer myLineRend;
        public Transform myDot;
        public SpriteRenderer myDotRend;

        /// <summary>
        /// Parks the line and dot at x -100, the same spot playerInput's hide branch tests before
        /// parking them itself.
        /// </summary>
        public void hideLine()
        {
            myLine.position = new Vector3(-100f, 0f, 0f);
            myDot.position = new Vector3(-100f, 0f, 0f);
        }
    }

    /// <summary>
    /// Lays out the arena wave counter. It writes the number, places the right mesh just after the
    /// left one with a 0.2 gap, then shifts both by half the difference between their left and
    /// right extents around waveGroup. For example, extents of 3 left and 1 right give a push of 1,
    /// leaving 2 on each side. The 1.7 scale starts the pop that UIAnimation shrinks back.
    /// </summary>
    void UpdateWaveCount()
    {
        waveText.text = arenaWave.ToString();

        waveTransforms[1].position = new Vector3(waveMeshes[0].bounds.max.x + waveMeshes[1].bounds.size.x * .5f + .2f, waveTransforms[1].position.y, waveTransforms[1].position.z);

        float leftSide = waveGroup.position.x - waveMeshes[0].bounds.min.x;
        float rightSide = waveMeshes[1].bounds.max.x - waveGroup.position.x;

        float pushtowards = (leftSide - rightSide) * .5f;
        waveTransforms[0].position += new Vector3(pushtowards, 0f, 0f);
        waveTransforms[1].position += new Vector3(pushtowards, 0f, 0f);

        waveTransforms[1].localScale = new Vector3(1.7f, 1.7f, 1.7f);
    }

    /// <summary>
    /// Prepares the scene before the first frame: network rates, UI dots, tutorial objects, the
    /// local party, the master's enemy pool and map, and the camera fit to the screen shape.
    /// </summary>
    void Awake()
    {
        // Serialization rate drops as players join: 9 for one or two players, 7 for three, 6 for
        // four or more.
        PhotonNetwork.sendRate = 15;

        if (PhotonNetwork.playerList.Length <= 2)
        {
            PhotonNetwork.sendRateOnSerialize = 9;
        }
        else if (PhotonNetwork.playerList.Length == 3)
        {
            PhotonNetwork.sendRateOnSerialize = 7;
        }
        else if (PhotonNetwork.playerList.Length >= 4)
        {
            PhotonNetwork.sendRateOnSerialize = 6;
        }

        // Resend limits for reliable messages.
        PhotonNetwork.QuickResends = 3;
        PhotonNetwork.MaxResendsBeforeDisconnect = 7;

        // Buttons start hidden at scale 0; UIAnimation grows them only while a hero is selected.
        for (int i = 0; i < abilityButtons.Length; i++)
        {
            abilityButtons[i].localScale = Vector3.zero;
        }
        GameObject databaseObject = GameObject.Find("DATABASE");

        if (databaseObject != null)
        {
            DB = databaseObject.GetComponent<Database>();
        }

        // Frames need this reference back to the controller.
        for (int i = 0; i < partyFrames.Length; i++)
        {
            partyFrames[i].motherBrain = this;
        }

        // Builds the remaining progress dots by cloning the previous one under the same parent,
        // 0.75 further right. For example, a pullCount of 4 gives dots at local x offsets 0, 0.75,
        // 1.5 and 2.25 from the first. Dot 0 starts growing as the current pull.
        for (int i = 1; i < DB.pullCount; i++)
        {
            GameObject newDot = (GameObject)Instantiate(progressDots[i - 1].myGO);
            progressDots[i] = newDot.GetComponent<ProgressDot>();
            progressDots[i].myTransform.parent = progressDots[0].myTransform.parent;
            progressDots[i].myTransform.position = progressDots[i - 1].myTransform.position;
            progressDots[i].myTransform.rotation = progressDots[i - 1].myTransform.rotation;
            progressDots[i].myTransform.localPosition += new Vector3(.75f, 0f, 0f);
        }
        progressDots[0].grow = true;

        if (DB.UIstyle == 1)
        {
            progressDotGroup.localPosition = new Vector3(.88f, -1.86f, 0f);
        }

        // Tutorial setup: input starts locked, the dialog and its text speed are created, then
        // four circles and two pointer fingers. Selection, ally targeting and proximity aggro stay
        // off until the script unlocks them.
        if (DB.tutorialMode)
        {
            killInput = true;

            GameObject dialogObject = (GameObject)Instantiate(Resources.Load("Tutorial/TutorialDialog", typeof(GameObject)));
            tutorialDialog = dialogObject.GetComponent<TutorialDialog>();
            // A DB.textSpeed of 0 gives the dialog a speed of 100; any other value uses 10000.
            if (DB.textSpeed == 0)
            {
                tutorialDialog.textSpeed = 100f;
            }
            else
            {
                tutorialDialog.textSpeed = 10000f;
            }

            dialogObject = (GameObject)Instantiate(Resources.Load("Effects/TutorialCircle", typeof(GameObject)));
            tutorialCircles[0] = dialogObject.GetComponent<Effect>();
            dialogObject = (GameObject)Instantiate(Resources.Load("Effects/TutorialCircle", typeof(GameObject)));
            tutorialCircles[1] = dialogObject.GetComponent<Effect>();
            dialogObject = (GameObject)Instantiate(Resources.Load("Effects/TutorialCircle", typeof(GameObject)));
            tutorialCircles[2] = dialogObject.GetComponent<Effect>();
            dialogObject = (GameObject)Instantiate(Resources.Load("Effects/TutorialCircle", typeof(GameObject)));
            tutorialCircles[3] = dialogObject.GetComponent<Effect>();

            dialogObject = (GameObject)Instantiate(Resources.Load("Tutorial/Finger", typeof(GameObject)));
            tutorialFingers[0] = dialogObject.GetComponent<Finger>();
            dialogObject = (GameObject)Instantiate(Resources.Load("Tutorial/Finger", typeof(GameObject)));
            tutorialFingers[1] = dialogObject.GetComponent<Finger>();

            selectionDisabled = true;
            targetAlliesDisabled = true;
            proximityAggroDisabled = true;
        }


        // Resumes Photon message processing; the scene-leaving code here stops the queue before
        // loading the transfer scene.
        PhotonNetwork.isMessageQueueRunning = true;
        float screenWidth = Screen.width;
        draggingThreshold = screenWidth * .03f;

        // Spawns each non-empty party slot for this client. The hero's compiled stats are
        // flattened into one pipe-separated string of 16 fields for Initialize; the minion and
        // enemy strings below use the same field order, so any new stat must be added to all three
        // builders.
        for (int i = 0; i < DB.activeParty.Length; i++)
        {
            if (DB.activeParty[i] != heroID.empty)
            {
                // GENERATE STATS STRING
                StatPack stats = DB.compileStats(DB.activeParty[i]);
                string tempStats = stats.weaponPower.ToString() + "|" + stats.abilityPower.ToString() + "|" + stats.armor.ToString() + "|" + stats.deflection.ToString() + "|" + stats.critChance.ToString() + "|" + stats.critPower.ToString() + "|" + stats.haste.ToString() + "|" + stats.skillHaste.ToString() + "|" + stats.regen.ToString() + "|" + stats.bonusHealing.ToString() + "|" + stats.noCooldownChance.ToString() + "|" + stats.lifeDrain.ToString() + "|" + stats.moveSpeed.ToString() + "|" + stats.bonusXP.ToString() + "|" + stats.bonusGold.ToString() + "|" + stats.maxHealth.ToString();

                // GET INDEX OF CURRENT HERO
                int heroIndex = (int)DB.activeParty[i];

                // GET PREFAB PATH
                string tempPrefab = DB.heroes.heroes[heroIndex].prefabPath;

                // GENERATE TALENTS STRING
                string talentString = buildTalentString(heroIndex);

                // SPAWN
                GameObject go = PhotonNetwork.Instantiate(tempPrefab, new Vector3(-15f, 0f, 0f), Quaternion.identity, 0);
                // The hero is created at x -15; buildHeroList later moves it to its start position
                // once the countdown ends.
                Actor heroLink = go.GetComponent<Actor>();
                // The first equipment slot's item id is passed as the hero's weapon item.
                itemID tempItemID = DB.heroes.heroes[heroIndex].equipment[0].id;


                // Heroes get the party level, their weapon item and their own talent string.
                heroLink.Initialize(tempStats, DB.level, tempItemID, talentString);
                // Each minion type in the hero's myMinions is pre-spawned to fill its pool.
                // Minions copy the owner's stats except weaponPower and maxHealth, which are
                // scaled by the type's ratios.
                if (heroLink.myMinions.Length > 0)
                {
                    for (int m = 0; m < heroLink.myMinions.Length; m++)
                    {
                        // GET PREFAB PATH
                        tempPrefab = heroLink.myMinions[m].minionPrefab;
                        float healthRatio = heroLink.myMinions[m].healthRatio;
                        // Talent 1 of the Cyrus hero type multiplies minion health ratio by 1.75,
                        // so a ratio of 0.5 becomes 0.875 of the owner's max health.
                        if (heroLink.heroType == heroID.Cyrus && DB.heroes.heroes[(int)heroID.Cyrus].talents[1].active)
                        {
                            healthRatio *= 1.75f;
                        }
                        float powerRatio = heroLink.myMinions[m].powerRatio;
                        // Talent 2 of the Cyrus hero type multiplies the power ratio by 1.25, for
                        // example 0.8 to 1.0 of the owner's weapon power.
                        if (heroLink.heroType == heroID.Cyrus && DB.heroes.heroes[(int)heroID.Cyrus].talents[2].active)
                        {
                            powerRatio *= 1.25f;
                        }

                        // GENERATE STATS STRING
                        tempStats = (stats.weaponPower * powerRatio).ToString() + "|" + stats.abilityPower.ToString() + "|" + stats.armor.ToString() + "|" + stats.deflection.ToString() + "|" + stats.critChance.ToString() + "|" + stats.critPower.ToString() + "|" + stats.haste.ToString() + "|" + stats.skillHaste.ToString() + "|" + stats.regen.ToString() + "|" + stats.bonusHealing.ToString() + "|" + stats.noCooldownChance.ToString() + "|" + stats.lifeDrain.ToString() + "|" + stats.moveSpeed.ToString() + "|" + stats.bonusXP.ToString() + "|" + stats.bonusGold.ToString() + "|" + (stats.maxHealth * healthRatio).ToString();

                        // Fills every slot of the pool with a network-spawned minion; each gets
                        // the sword1 item and the owner's talent string.
                        for (int j = 0; j < heroLink.myMinions[m].pool.Length; j++)
                        {
                            // SPAWN
                            go = PhotonNetwork.Instantiate(tempPrefab, new Vector3(-15f, 0f, 0f), Quaternion.identity, 0);
                            Actor minionLink = go.GetComponent<Actor>();
                            heroLink.myMinions[m].pool[j] = minionLink;
                            minionLink.Initialize(tempStats, DB.level, itemID.sword1, talentString);
                        }
                    }

                }
            }
        }


        // Only the master client spawns enemies and the map; other clients receive them through
        // the network instantiation.
        if (PhotonNetwork.isMasterClient)
        {
            GameObject go = null;
            // Clears every enemy's inCurrentQuest flag first, so types left over from an earlier
            // quest are not pooled again.
            for (int i = 0; i < DB.enemies.enemies.Length; i++)
            {
                DB.enemies.enemies[i].inCurrentQuest = false;
            }
            // Marks every enemy type this quest can spawn: each pull entry names a pull in a zone
            // (-1 means no pull), each pull has spawn groups, and each listed enemy also marks its
            // adds.
            for (int l = 0; l < DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls.Length; l++)
            {
                int pullIndex = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls[l];
                int pullZoneIndex = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pullZones[l];
                if (pullIndex != -1)
                {
                    for (int s = 0; s < DB.zones.zones[pullZoneIndex].pulls[pullIndex].spawnGroups.Length; s++)
                    {
                        for (int e = 0; e < DB.zones.zones[pullZoneIndex].pulls[pullIndex].spawnGroups[s].enemies.Length; e++)
                        {
                            int thisEnemy = (int)DB.zones.zones[pullZoneIndex].pulls[pullIndex].spawnGroups[s].enemies[e];
                            DB.enemies.enemies[thisEnemy].inCurrentQuest = true;
                            for (int a = 0; a < DB.enemies.enemies[thisEnemy].adds.Length; a++)
                            {
                                int thisAdd = (int)DB.enemies.enemies[thisEnemy].adds[a];
                                DB.enemies.enemies[thisAdd].inCurrentQuest = true;
                            }
                        }
                    }
                }
            }
            // Pools eight copies of each marked enemy type at x -100, out of view. spawnEnemy
            // later takes the first unused copy of a type, so eight is the most of one type alive
            // at once.
            for (int i = 0; i < DB.enemies.enemies.Length; i++)
            {
                if (DB.enemies.enemies[i].inCurrentQuest)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        // CACHE STATS
                        StatPack stats = DB.compileEnemyStats(i);
                        string tempStats = stats.weaponPower.ToString() + "|" + stats.abilityPower.ToString() + "|" + stats.armor.ToString() + "|" + stats.deflection.ToString() + "|" + stats.critChance.ToString() + "|" + stats.critPower.ToString() + "|" + stats.haste.ToString() + "|" + stats.skillHaste.ToString() + "|" + stats.regen.ToString() + "|" + stats.bonusHealing.ToString() + "|" + stats.noCooldownChance.ToString() + "|" + stats.lifeDrain.ToString() + "|" + stats.moveSpeed.ToString() + "|" + stats.bonusXP.ToString() + "|" + stats.bonusGold.ToString() + "|" + stats.maxHealth.ToString();
                        string tempPrefab = DB.enemies.enemies[i].prefabPath;


                        go = PhotonNetwork.Instantiate(tempPrefab, new Vector3(-100f, 0f, 0f), Quaternion.identity, 0, null);
                        Actor enemyLink = go.GetComponent<Actor>();
                        // Enemies use the monster level, the sword1 item and an empty talent
                        // string.
                        enemyLink.Initialize(tempStats, DB.monsterLevel, itemID.sword1, string.Empty);

                        if (enemyLink.isBoss)
                        {
                            // Setting j past the bound ends the loop after the first copy, so a
                            // boss type gets a single pooled actor.
                            j = 99;
                        }
                    }
                }
            }

            // The quest's map index picks the map prefab, which is spawned at the origin as a
            // network object.
            int mapIndex = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].map;
            string mapPath = DB.zones.zones[DB.activeZone].maps[mapIndex].mapPath;

            go = PhotonNetwork.Instantiate(mapPath, new Vector3(0f, 0f, 0f), Quaternion.identity, 0, null);
            activeBackground = go.GetComponent<Background>();

            int tempTrackIndex = DB.zones.zones[DB.activeZone].maps[mapIndex].musicTrack;
            // A track index of -1 means any track: one is drawn from DB.musicPool, and the RPC
            // makes every client store the same choice.
            if (tempTrackIndex == -1)
            {
                tempTrackIndex = UnityEngine.Random.Range(0, DB.musicPool.Length);
            }
            photonView.RPC("selectMusicTrack", PhotonTargets.All, tempTrackIndex);
        }

        // Fits the orthographic camera to the screen shape. ratioDifference is 16/9 minus the
        // current aspect, snapped to 0 within 0.01, so narrower screens give positive values and
        // wider screens negative ones.
        float screenHeight = Screen.height;
        float currentScreenRatio = screenWidth / screenHeight;
        float ratioDifference = (currentScreenRatio - 16f / 9f) * -1f;
        if (ratioDifference < .01f && ratioDifference > -.01f)
        {
            ratioDifference = 0f;
        }
        if (ratioDifference > 0f)
        {
            // Narrow screens scale the difference by a constant, clamp it to 1, and zoom out up to
            // 2.1 units. For example, a 4:3 screen gives 0.4444 / 0.4446768 ≈ 0.999 and a size of
            // about 8.3. The tutorial dialog's show and hide spots are lowered by the same factor.
            ratioDifference /= .4446768f;
            if (ratioDifference > 1f)
            {
                ratioDifference = 1f;
            }
            cameraLens.orthographicSize = 6.2f + 2.1f * ratioDifference;

            if (DB.tutorialMode)
            {
                tutorialDialog.hidePosition = tutorialDialog.hidePosition + new Vector3(0f, -2f * ratioDifference, 0f);
                tutorialDialog.showPosition = tutorialDialog.showPosition + new Vector3(0f, -2f * ratioDifference, 0f);
            }
        }
        else if (ratioDifference < 0f)
        {
            // Wide screens divide by a negative constant so the factor is positive, clamp it to 1,
            // and zoom in up to 0.55 units. For example, a 2:1 screen gives 0.2222 / 0.3876 ≈
            // 0.573 and a size of about 5.89. The camera root starts raised at (0, 2, 2), and
            // cameraAnimation slides it home once the countdown ends.
            ratioDifference /= -.38755554f;
            if (ratioDifference > 1f)
            {
                ratioDifference = 1f;
            }
            cameraLens.orthographicSize = 6.2f - .55f * ratioDifference;

            cameraRoot.position = new Vector3(0f, 2f, 2f);

            if (DB.tutorialMode)
            {
                // In wide mode the tutorial dialog shrinks by up to 12% with the same factor.
                tutorialDialog.scaler.localScale = new Vector3(1f - .12f * ratioDifference, 1f - .12f * ratioDifference, 1f - .12f * ratioDifference);
            }
        }

        // Corners are read after the size change so they match the final view.
        topLeftCorner.position = cameraLens.ViewportToWorldPoint(new Vector3(0f, 1f, 2f));
        topRightCorner.position = cameraLens.ViewportToWorldPoint(new Vector3(1f, 1f, 2f));

        if (DB.arenaMode)
        {
            waveGroup.position = cameraLens.ViewportToWorldPoint(new Vector3(.5f, 1f, 2f));
            UpdateWaveCount();
        }
        else
        {
            waveGroup.position = new Vector3(0f, 100f, 0f);
        }
    }

    /// <summary>
    /// Encodes a hero's talents as "1" or "0" per talent, joined by pipes, followed by a tier: 1
    /// for 0 talent points, 2 for 1 point, 3 otherwise. For example, talents on, off, on with 1
    /// point give "1|0|1|2". A hero with no talents yields just the pipe and tier, such as "|1".
    /// </summary>
    string buildTalentString(int whichHero)
    {
        string newString = string.Empty;
        for (int i = 0; i < DB.heroes.heroes[whichHero].talents.Length; i++)
        {
            if (newString != string.Empty)
            {
                newString += "|";
            }
            if (DB.heroes.heroes[whichHero].talents[i].active)
            {
                newString += "1";
            }
            else
            {
                newString += "0";
            }
        }
        if (DB.heroes.heroes[whichHero].talentPoints == 0)
        {
            newString += "|1";
        }
        else if (DB.heroes.heroes[whichHero].talentPoints == 1)
        {
            newString += "|2";
        }
        else
        {
            newString += "|3";
        }
        return newString;
    }

    /// <summary>
    /// Runs only while paused. It reads one press (mouse on the two desktop platforms, first touch
    /// elsewhere) and acts once per press through fingerAlreadyDown. Pause or resume toggles the
    /// menu; surrender sends a defeat RPC to all clients and then closes the menu.
    /// </summary>
    void pauseMenuInput()
    {
        int numTouches = 0;
        Vector2 tempTouchPosition1 = new Vector2(0f, 0f);
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            if (Input.GetMouseButton(0))
            {
                numTouches = 1;
                tempTouchPosition1 = Input.mousePosition;
            }
        }
        else
        {
            numTouches = Input.touchCount;
            if (numTouches > 0)
            {
                tempTouchPosition1 = Input.GetTouch(0).position;
            }
        }
        if (numTouches > 0 && !fingerAlreadyDown)
        {
            fingerAlreadyDown = true;
            ray = cameraLens.ScreenPointToRay(tempTouchPosition1);
            if (Physics.Raycast(ray, out hit, 60f, UImask))
            {
                if (hit.transform.name == "pause" || hit.transform.name == "resume")
                {
                    pauseMenu();
                }
                else if (hit.transform.name == "surrender")
                {
                    photonView.RPC("defeatRPC", PhotonTargets.All);
                    pauseMenu();
                }
            }
        }
        else if (numTouches <= 0)
        {
            fingerAlreadyDown = false;
        }
    }

    /// <summary>
    /// Scripted lesson keyed on DB.tutorialProgress. A fresh tap advances the dialog stages listed
    /// in the first chain, while the later chain polls the game each frame for the event that ends
    /// a hands-on stage. Stages without a tap branch, such as 9, 11 or 12, ignore taps until their
    /// event occurs.
    /// </summary>
    void Tutorial()
    {
        // dialog delay A
        if (DB.tutorialProgress <= 1)
        {
            // Stages 0 and 1 wait 2.5 s after the battle starts, then show the first string and
            // move to stage 2.
            tutorialTimer += Time.deltaTime;
            if (tutorialTimer >= 2.5f)
            {
                tutorialDialog.changeString(DB.tutorialStrings[0]);
                tutorialDialog.show = true;
                DB.tutorialProgress = 2;
            }
        }

        // Counts presses the same way as the pause menu: mouse button 0 on the two desktop
        // platforms, touch count elsewhere.
        int numTouches = 0;

        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            if (Input.GetMouseButton(0))
            {
                numTouches = 1;
            }
        }
        else
        {
            numTouches = Input.touchCount;
        }

        // Only the frame a press begins counts as a tap; fingerAlreadyDown blocks the rest of a
        // held press.
        if (numTouches > 0 && !fingerAlreadyDown)
        {
            fingerAlreadyDown = true;

            // dialog advance A
            if (DB.tutorialProgress == 2)
            {
                tutorialDialog.changeString(DB.tutorialStrings[1]);
                DB.tutorialProgress = 3;
                globalSounds.Play(0);

                // Leaving stage 2 tunes the demo fight: actorList[1] gets triple weapon power, and
                // both heroes drop to 70% of max and current health, for example 100 to 70.
                actorList[1].stats.weaponPower *= 3f;
                actorList[1].stats.maxHealth *= .7f;
                actorList[1].health *= .7f;
                actorList[0].stats.maxHealth *= .7f;
                actorList[0].health *= .7f;
            }

            else if (DB.tutorialProgress == 3)
            {
                tutorialDialog.changeString(DB.tutorialStrings[2]);
                DB.tutorialProgress = 4;
                globalSounds.Play(0);
            }

            else if (DB.tutorialProgress == 4)
            {
                tutorialDialog.changeString(DB.tutorialStrings[3]);
                DB.tutorialProgress = 5;
                globalSounds.Play(0);
            }

            else if (DB.tutorialProgress == 5)
            {
                tutorialDialog.changeString(DB.tutorialStrings[4]);
                DB.tutorialProgress = 6;
                globalSounds.Play(0);
            }

            else if (DB.tutorialProgress == 6)
            {
                tutorialDialog.changeString(DB.tutorialStrings[5]);
                DB.tutorialProgress = 7;
                globalSounds.Play(0);
            }

            // dialog advance B
            else if (DB.tutorialProgress == 7)
            {
                // Stage 7 shows the first two circles, one near each side; stage 9 then waits for
                // the heroes to reach them.
                tutorialDialog.changeString(DB.tutorialStrings[6]);
                DB.tutorialProgress = 8;
                globalSounds.Play(0);
                tutorialCircles[0].Play(new Vector3(6.75f, 0f, -3.78f), null, 1f);
                tutorialCircles[1].Play(new Vector3(-7.12f, 0f, -4.04f), null, 1f);

            }

            // dialog hide B
            else if (DB.tutorialProgress == 8)
            {
                // Stage 8 hides the dialog, unlocks input, and points each finger from a hero to
                // its circle.
                tutorialDialog.show = false;
                DB.tutorialProgress = 9;
                killInput = false;
                globalSounds.Play(0);
                tutorialFingers[0].activate(actorList[0].myTransform, tutorialCircles[0].myTransform, new Vector3(0f, 1.5f, 0f), new Vector3(0f, 0f, 0f));
                tutorialFingers[1].activate(actorList[1].myTransform, tutorialCircles[1].myTransform, new Vector3(0f, 1.5f, 0f), new Vector3(0f, 0f, 0f));
            }

            // spawn enemies
            else if (DB.tutorialProgress == 10)
            {
                // Stage 10 turns spawning on with no delay; stage 11 below gives the spawner a 0.1
                // s window and then shuts it again.
                spawnDelay = 0f;
                tutorialDialog.show = false;
                DB.tutorialProgress = 11;
                globalSounds.Play(0);
                DB.spawningDisabled = false;
                tutorialTimer = 0f;
            }

            // spawn allies
            else if (DB.tutorialProgress == 13)
            {
                // Stage 13 reopens spawning in the same way, and stage 14 below holds spawnDelay
                // at 0 while waiting for damage.
                spawnDelay = 0f;
                tutorialDialog.show = false;
                DB.tutorialProgress = 14;
                globalSounds.Play(0);
                DB.spawningDisabled = false;
                tutorialTimer = 0f;
            }

            // dialog advance C
            else if (DB.tutorialProgress == 15)
            {
                // Stage 15 restores auto attacks and input and points from actorList[1] at the
                // last spawned enemy.
                tutorialDialog.show = false;
                autoAttacksDisabled = false;
                killInput = false;
                DB.tutorialProgress = 16;
                globalSounds.Play(0);
                tutorialFingers[0].activate(actorList[1].myTransform, lastSpawnedEnemy.myTransform, new Vector3(0f, 1.5f, 0f), new Vector3(0f, 1.3f, 0f));
            }

            // dialog advance D
            else if (DB.tutorialProgress == 17)
            {
                tutorialDialog.changeString(DB.tutorialStrings[11]);
                DB.tutorialProgress = 18;
                globalSounds.Play(0);

            }

            // finger drag
            else if (DB.tutorialProgress == 18)
            {
                // Stage 18 enables ally targeting and points from actorList[0] to actorList[1];
                // stage 19 waits for the heal.
                killInput = false;
                targetAlliesDisabled = false;
                tutorialDialog.show = false;
                DB.tutorialProgress = 19;
                globalSounds.Play(0);
                tutorialFingers[0].activate(actorList[0].myTransform, actorList[1].myTransform, new Vector3(0f, 1.5f, 0f), new Vector3(0f, 1.3f, 0f));
            }

            // select hero
            else if (DB.tutorialProgress == 20)
            {

                // Stage 20 enables selection and points at actorList[0] itself; stage 21 waits for
                // that hero to be selected.
                killInput = false;
                selectionDisabled = false;
                tutorialDialog.show = false;
                DB.tutorialProgress = 21;
                globalSounds.Play(0);
                tutorialFingers[0].activate(actorList[0].myTransform, actorList[0].myTransform, new Vector3(0f, 1.5f, 0f), new Vector3(0f, 1.5f, 0f));
            }

            // abilities
            else if (DB.tutorialProgress == 22)
            {
                // Stage 22 points at the first ability button; stage 23 waits for the hero to
                // enter its special action.
                killInput = false;
                tutorialDialog.show = false;
                DB.tutorialProgress = 23;
                globalSounds.Play(0);
                tutorialFingers[0].activate(abilityButtons[0], abilityButtons[0], new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
            }

            // dialog advance E
            else if (DB.tutorialProgress == 24)
            {
                tutorialDialog.changeString(DB.tutorialStrings[15]);
                tutorialDialog.show = true;
                DB.tutorialProgress = 25;
                globalSounds.Play(0);

            }

            // move away
            else if (DB.tutorialProgress == 25)
            {
                tutorialDialog.show = false;
                DB.tutorialProgress = 26;
                globalSounds.Play(0);
                // Stage 25 walks both heroes 12 units right, and stage 26 times the fade and exit
                // from this point.
                actorList[0].moveCommand(actorList[0].myTransform.position + new Vector3(12f, 0f, 0f));
                actorList[1].moveCommand(actorList[1].myTransform.position + new Vector3(12f, 0f, 0f));
                tutorialTimer = 0f;
            }
        }
        else if (numTouches == 0)
        {
            // No press this frame, so the next press counts as a new tap.
            fingerAlreadyDown = false;
        }

        if (DB.tutorialProgress == 11)
        {
            // Stage 11 lets spawning run for 0.1 s, then disables it and points from actorList[1]
            // at the enemy that just spawned.
            tutorialTimer += Time.deltaTime;
            if (tutorialTimer >= .1)
            {
                tutorialTimer = 0f;
                DB.spawningDisabled = true;
                DB.tutorialProgress = 12;
                tutorialFingers[0].activate(actorList[1].myTransform, lastSpawnedEnemy.myTransform, new Vector3(0f, 1.5f, 0f), new Vector3(0f, 1.3f, 0f));

            }
        }
        // dialog C
        else if (DB.tutorialProgress == 12)
        {
            // Stage 12 hides the finger once the hero targets that enemy and moves on to stage 13
            // when the enemy dies.
            if (actorList[1].myTarget == lastSpawnedEnemy)
            {
                tutorialFingers[0].active = false;
            }
            if (lastSpawnedEnemy.health <= 0f)
            {
                DB.tutorialProgress = 13;
                killInput = true;
                tutorialDialog.changeString(DB.tutorialStrings[8]);
                tutorialDialog.show = true;
            }
        }
        else if (DB.tutorialProgress == 14)
        {
            // Stage 14 holds spawnDelay at 0 so spawns come at once. The first damage to
            // actorList[0] turns auto attacks off and shows the next string.
            spawnDelay = 0f;
            if (actorList[0].health < actorList[0].stats.maxHealth)
            {
                autoAttacksDisabled = true;
                DB.tutorialProgress = 15;
                tutorialDialog.changeString(DB.tutorialStrings[9]);
                tutorialDialog.show = true;
            }
        }
        else if (DB.tutorialProgress == 16)
        {
            // Stage 16 repeats the target-and-kill check from stage 12 and leads to stage 17.
            if (actorList[1].myTarget == lastSpawnedEnemy)
            {
                tutorialFingers[0].active = false;
            }
            if (lastSpawnedEnemy.health <= 0f)
            {
                DB.tutorialProgress = 17;
                tutorialDialog.changeString(DB.tutorialStrings[10]);
                tutorialDialog.show = true;
                killInput = true;
            }
        }
        else if (DB.tutorialProgress == 19)
        {
            if (actorList[0].myTarget == actorList[1])
            {
                tutorialFingers[0].active = false;
            }
            // Stage 19 ends when actorList[1] is back at full health; actorList[0]'s target is
            // cleared so it stops acting on its ally.
            if (actorList[1].health >= actorList[1].stats.maxHealth)
            {
                actorList[0].myTarget = null;
                tutorialDialog.changeString(DB.tutorialStrings[12]);
                tutorialDialog.show = true;
                DB.tutorialProgress = 20;
            }
        }
        else if (DB.tutorialProgress == 21)
        {
            // Stage 21 ends when actorList[0] is the selected hero; selection is locked again
            // afterwards.
            if (selectedHero == actorList[0])
            {
                selectionDisabled = true;
                tutorialFingers[0].active = false;
                tutorialDialog.changeString(DB.tutorialStrings[13]);
                tutorialDialog.show = true;
                DB.tutorialProgress = 22;
            }
        }
        else if (DB.tutorialProgress == 23)
        {
            // Stage 23 ends as soon as actorList[0] is in its special action state.
            if (actorList[0].myState == ActorState.specialAction)
            {
                killInput = true;
                tutorialFingers[0].active = false;
                DB.tutorialProgress = 24;
                tutorialDialog.changeString(DB.tutorialStrings[14]);
                tutorialDialog.show = true;
            }
        }
        else if (DB.tutorialProgress == 26)
        {
            // Stage 26 starts the fade at 0.7 s and leaves at 2.7 s.
            tutorialTimer += Time.deltaTime;
            if (tutorialTimer >= .7f)
            {
                fade = true;
            }
            if (tutorialTimer >= 2.7f)
            {
                // Progress 100 marks the tutorial done. The party is set to the Cedric and Mint
                // hero types, and the transfer scene is told to go to the main menu.
                DB.tutorialProgress = 100;
                DB.tutorialMode = false;

                DB.activeParty[0] = heroID.Cedric;
                DB.activeParty[1] = heroID.Mint;

                DB.transferLevel = "mainmenu";
                // The message queue stops before the scene change; Awake in the next battle turns
                // it back on.
                PhotonNetwork.isMessageQueueRunning = false;
                SceneManager.LoadScene("transfer");
            }
        }
        // Stage 9 checks every circle against both heroes each frame; a hero within 1.6 units ends
        // that circle.
        if (DB.tutorialProgress == 9)
        {
            for (int i = 0; i < 4; i++)
            {
                if (Vector3.Distance(actorList[0].myTransform.position, tutorialCircles[i].myTransform.position) <= 1.6f || Vector3.Distance(actorList[1].myTransform.position, tutorialCircles[i].myTransform.position) <= 1.6f)
                {
                    tutorialCircles[i].endEffect();
                    // Reaching circle 0 or 1 shows circle 2 or 3 and re-aims that side's finger;
                    // reaching circle 2 or 3 hides the finger.
                    if (i == 0)
                    {
                        tutorialCircles[2].Play(new Vector3(3f, 0f, 1.07f), null, 1f);
                        tutorialFingers[0].activate(actorList[0].myTransform, tutorialCircles[2].myTransform, new Vector3(0f, 1.5f, 0f), new Vector3(0f, 0f, 0f));
                    }
                    else if (i == 1)
                    {
                        tutorialCircles[3].Play(new Vector3(-3.7f, 0f, 1.5f), null, 1f);
                        tutorialFingers[1].activate(actorList[1].myTransform, tutorialCircles[3].myTransform, new Vector3(0f, 1.5f, 0f), new Vector3(0f, 0f, 0f));
                    }
                    else if (i == 2)
                    {
                        tutorialFingers[0].active = false;
                    }
                    else if (i == 3)
                    {
                        tutorialFingers[1].active = false;
                    }
                    globalSounds.Play(6);
                }
            }

            // The stage ends when all four circles report an x below -90, which this check takes
            // to mean their effects have ended.
            if (tutorialCircles[0].myTransform.position.x < -90f)
            {
                if (tutorialCircles[1].myTransform.position.x < -90f)
                {
                    if (tutorialCircles[2].myTransform.position.x < -90f)
                    {
                        if (tutorialCircles[3].myTransform.position.x < -90f)
                        {
                            DB.tutorialProgress = 10;
                            tutorialDialog.changeString(DB.tutorialStrings[7]);
                            tutorialDialog.show = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Going to the background during a multiplayer match leaves the match. It sets the disconnect
    /// notice and main-menu destination, then disconnects; OnDisconnectedFromPhoton saves and
    /// changes the scene.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (DB.multiplayer)
            {
                DB.transferLevel = "mainmenu";
                DB.announceDisconnect = true;
                DB.multiplayer = false;
                PhotonNetwork.Disconnect();
            }
        }
    }

    /// <summary>
    /// Per-frame driver. Until all players are ready it only waits. During the countdown it counts
    /// down, and after it, it handles input, wipe checks, spawning and the tutorial. The ready
    /// broadcast, animations and end sequences run in every phase.
    /// </summary>
    void Update()
    {
        DebugTools();

        if (allPlayersReady)
        {
            if (shortCountdown <= 0f)
            {
                // Gameplay input runs only when neither the tutorial nor an ending has locked it
                // and the pause menu is closed; while paused only the menu reads input.
                if (!killInput && !pauseActive)
                {
                    playerInput();
                    PCInput();
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        pauseMenu();
                    }
                }
                else if (pauseActive)
                {
                    pauseMenuInput();
                }

                // The master checks the first four actorList slots, which buildHeroList fills with
                // heroes first. With no hero alive a defeat starts, except in arena mode, where a
                // wipe ends the run through arenaVictoryStart with the XP gathered so far.
                if (PhotonNetwork.isMasterClient)
                {
                    bool wiped = true;
                    for (int i = 0; i < 4; i++)
                    {
                        if (actorList[i] != null && actorList[i].isHero && actorList[i].health > 0f)
                        {
                            wiped = false;
                        }
                    }
                    if (wiped && !defeatStarted)
                    {
                        defeatStarted = true;
                        if (DB.arenaMode)
                        {
                            arenaVictoryStart();
                        }
                        else
                        {
                            photonView.RPC("defeatRPC", PhotonTargets.All);
                        }
                    }
                }

                // Spawning is the master's job and stops once a defeat or arena ending has
                // started.
                if (PhotonNetwork.isMasterClient && !DB.spawningDisabled && !defeatStarted)
                {
                    SpawnEnemies();
                }
                if (DB.tutorialMode)
                {
                    Tutorial();
                }

                if (forceActorListRebuild > 0f)
                {
                    forceActorListRebuild -= Time.deltaTime;
                    if (forceActorListRebuild <= 0f)
                    {
                        buildHeroList();
                    }
                }
            }
            else
            {
                // Countdown end: clears the fade, recentres the camera, starts the chosen track
                // and builds actorList. In offline mode this happens on the first ready frame.
                shortCountdown -= Time.deltaTime;
                if (shortCountdown <= 0f || PhotonNetwork.offlineMode)
                {
                    fade = false;
                    centerCamera = true;
                    startMusic();

                    buildHeroList();
                    shortCountdown = 0f;

                    //Check for early load backgrounds
                    if (activeBackground == null)
                    {
                        // Only the master got activeBackground from its own spawn in Awake; other
                        // clients find the network-spawned map by its Map tag.
                        GameObject tempBackObject = GameObject.FindWithTag("Map");
                        if (tempBackObject != null)
                        {
                            activeBackground = tempBackObject.GetComponent<Background>();
                        }
                    }
                }
            }

        }
        else
        {
            waitForReadySignal();
        }

        // One-shot ReadyUp to all clients, this one included; each client's waitForReadySignal
        // compares its count with the player count.
        if (readyBroadcastDelay > 0f)
        {
            readyBroadcastDelay -= Time.deltaTime;
            if (readyBroadcastDelay <= 0f || PhotonNetwork.offlineMode)
            {
                readyBroadcastDelay = 0f;
                photonView.RPC("ReadyUp", PhotonTargets.All);
            }
        }

        cameraAnimation();
        UIAnimation();
        faderAnimation();
        timeDilation();

        // Victory takes priority, so a defeat that starts after a victory has begun does not play.
        if (victoryStep >= 1)
        {
            VictorySequence();
        }
        else if (defeatStep >= 1)
        {
            DefeatSequence();
        }

        // The wave reward runs alongside the other sequences, as it does during an arena run.
        if (waveRewardStep >= 1)
        {
            WaveRewardSequence();
        }
    }

    /// <summary>
    /// Sets the game speed each frame. A single-player pause nearly freezes time, the editor
    /// slow-mo toggle or any actor with suppressTime above 0 gives 0.1, and otherwise speed is 1.
    /// It also dims the background while any actor has dimBackground above 0 and fades the bloom.
    /// </summary>
    void timeDilation()
    {
        if (pauseActive && !DB.multiplayer)
        {
            // A tiny nonzero scale rather than 0 keeps the UI lerps that divide by Time.timeScale
            // finite. In multiplayer a pause leaves time running.
            Time.timeScale = .00001f;
        }
        else if (slowmo)
        {
            if (Time.timeScale != .1f)
            {
                Time.timeScale = .1f;
            }
        }
        else
        {
            bool timeAltered = false;
            for (int i = 0; i < actorList.Length; i++)
            {
                if (actorList[i] != null && actorList[i].suppressTime > 0f)
                {
                    timeAltered = true;
                    // Setting i to the length ends the scan at the first match.
                    i = actorList.Length;
                }
            }
            if (timeAltered)
            {
                if (Time.timeScale != .1f)
                {
                    Time.timeScale = .1f;
                }
            }
            else if (Time.timeScale != 1f)
            {
                Time.timeScale = 1f;
            }
        }
        if (activeBackground != null)
        {
            bool dimBack = false;
            for (int i = 0; i < actorList.Length; i++)
            {
                if (actorList[i] != null && actorList[i].dimBackground > 0f)
                {
                    dimBack = true;
                    i = actorList.Length;
                }
            }
            if (dimBack)
            {
                activeBackground.dim = true;
            }
            else
            {
                activeBackground.dim = false;
            }
        }

        if (bloomPercentage > 0f)
        {
            // Bloom fades at 1.15 per second; a value of 1 gives intensity 20 and reaches 0 in
            // about 0.87 s. The clamp stops the write at exactly 0, after which this block no
            // longer runs.
            bloomPercentage -= Time.deltaTime * 1.15f;

            if (bloomPercentage < 0f)
            {
                bloomPercentage = 0f;
            }

            var bloomModel = ppProfile.bloom.settings;
            bloomModel.bloom.intensity = bloomPercentage * 20f;
            ppProfile.bloom.settings = bloomModel;
        }



    }

    void cameraAnimation()
    {
        if (centerCamera)
        {
            if (cameraRoot.position.x != 0f || cameraRoot.position.y != 0f || cameraRoot.position.z != 0f)
            {
                // Eases the camera root toward the origin at a rate of 2 per second of deltaTime;
                // the Lerp never lands exactly, so this keeps running while the root is off the
                // origin.
                cameraRoot.position = Vector3.Lerp(cameraRoot.position, new Vector3(0f, 0f, 0f), Time.deltaTime * 2f);
            }
        }
    }

    /// <summary>
    /// Per-frame UI animation: the arena wave counter, the progress dots, victory-step scale lerps,
    /// the XP and currency fades, and the ability buttons, chaser lights, cooldown shades and
    /// flashes for the selected hero.
    /// </summary>
    void UIAnimation()
    {
        if (DB.arenaMode)
        {
            if (fadeWaveCounter)
            {
                // The old wave number fades at 1 alpha per second; once gone, the colour is reset
                // to opaque white and UpdateWaveCount writes the new number with its scale pop.
                float alpha = waveText.color.a;
                alpha -= Time.deltaTime;
                if (alpha <= 0f)
                {
                    waveText.color = new Color(1f, 1f, 1f, 1f);
                    UpdateWaveCount();
                    fadeWaveCounter = false;
                }
                else
                {
                    waveText.color = new Color(1f, 1f, 1f, alpha);
                }
            }

            if (waveTransforms[1].localScale.x > 1f)
            {
                waveTransforms[1].localScale = Vector3.Lerp(waveTransforms[1].localScale, new Vector3(1f, 1f, 1f), Time.deltaTime * 8f);
            }
        }

        progressBarSequence();
        for (int i = 0; i < progressDots.Length; i++)
        {
            if (progressDots[i] != null)
            {
                progressDots[i].RemoteUpdate();
            }
        }

        // Victory steps gate these lerps; each group gets a larger start scale at its step and
        // shrinks toward its resting size at 15 per second.
        if (victoryStep >= 3)
        {
            xpFrame.localScale = Vector3.Lerp(xpFrame.localScale, new Vector3(2.76f, 2.76f, 2.76f), Time.deltaTime * 15f);
        }

        if (victoryStep >= 4)
        {
            xpGainDisplay.localScale = Vector3.Lerp(xpGainDisplay.localScale, new Vector3(.0225f, .0225f, .0225f), Time.deltaTime * 15f);
            xpBar.localScale = Vector3.Lerp(xpBar.localScale, xpBarWhite.localScale, Time.deltaTime * 12f);
        }
        if (victoryStep >= 8)
        {
            bonusXPText.localScale = Vector3.Lerp(bonusXPText.localScale, new Vector3(.0225f, .0225f, .0225f), Time.deltaTime * 15f);
        }

        // Entry 2 is cut first; the rest lose 2 alpha per second. The shadow texts run 0.3 below
        // the main alpha.
        if (hideXPBar)
        {
            xpBarFade[2].enabled = false;
            if (xpBarFade[0].color.a > 0f)
            {
                for (int i = 0; i < xpBarFade.Length; i++)
                {
                    xpBarFade[i].color = new Color(xpBarFade[i].color.r, xpBarFade[i].color.g, xpBarFade[i].color.b, xpBarFade[i].color.a - Time.deltaTime * 2f);
                }
                partyLevelText[0].color = new Color(partyLevelText[0].color.r, partyLevelText[0].color.g, partyLevelText[0].color.b, xpBarFade[0].color.a);
                partyLevelText[1].color = new Color(partyLevelText[1].color.r, partyLevelText[1].color.g, partyLevelText[1].color.b, xpBarFade[0].color.a - .3f);
                xpGainText[0].color = new Color(xpGainText[0].color.r, xpGainText[0].color.g, xpGainText[0].color.b, xpBarFade[0].color.a);
                xpGainText[1].color = new Color(xpGainText[1].color.r, xpGainText[1].color.g, xpGainText[1].color.b, xpBarFade[0].color.a - .3f);
                bonuxXPFade[0].color = xpGainText[0].color;
                bonuxXPFade[1].color = xpGainText[1].color;
            }
        }
        // The icon and the item text each drive their card. The second layer follows 0.3 below,
        // and the item frame parts copy the text alphas.
        if (fadeCurrencyDisplay)
        {
            if (currencyGainIcon[0].color.a > 0f)
            {
                //currency
                currencyGainIcon[0].color = new Color(currencyGainIcon[0].color.r, currencyGainIcon[0].color.g, currencyGainIcon[0].color.b, currencyGainIcon[0].color.a - Time.deltaTime * 2f);
                currencyGainIcon[1].color = new Color(currencyGainIcon[1].color.r, currencyGainIcon[1].color.g, currencyGainIcon[1].color.b, currencyGainIcon[0].color.a - .3f);
                currencyGainTitle[0].color = currencyGainIcon[0].color;
                currencyGainTitle[1].color = new Color(currencyGainTitle[1].color.r, currencyGainTitle[1].color.g, currencyGainTitle[1].color.b, currencyGainIcon[1].color.a);
                currencyGainText[0].color = currencyGainIcon[0].color;
                currencyGainText[1].color = currencyGainTitle[1].color;
            }
            if (itemText[0].color.a > 0f)
            {
                //item
                itemText[0].color = new Color(itemText[0].color.r, itemText[0].color.g, itemText[0].color.b, itemText[0].color.a - Time.deltaTime * 2f);
                itemText[1].color = new Color(itemText[1].color.r, itemText[1].color.g, itemText[1].color.b, itemText[0].color.a - .3f);
                itemTextTitle[0].color = itemText[0].color;
                itemTextTitle[1].color = itemText[1].color;
                itemIcon.color = new Color(itemIcon.color.r, itemIcon.color.g, itemIcon.color.b, itemText[0].color.a);
                itemBorder.color = new Color(itemBorder.color.r, itemBorder.color.g, itemBorder.color.b, itemText[0].color.a);
                itemBackground.color = new Color(itemBackground.color.r, itemBackground.color.g, itemBackground.color.b, itemText[1].color.a);
            }
        }
        if (victoryStep >= 3 || waveRewardStep > 0)
        {
            currencyGainGroup.localScale = Vector3.Lerp(currencyGainGroup.localScale, new Vector3(1f, 1f, 1f), Time.deltaTime * 15f);
        }

        if (victoryStep >= 8 && DB.arenaMode)
        {
            wavesClearedGroup.localScale = Vector3.Lerp(wavesClearedGroup.localScale, new Vector3(1f, 1f, 1f), Time.deltaTime * 15f);
        }

        if (DB.arenaMode && victoryStep >= 8)
        {
            arenaTotalsGroup.localScale = Vector3.Lerp(arenaTotalsGroup.localScale, new Vector3(1f, 1f, 1f), Time.deltaTime * 15f);
        }

        if (victoryStep >= 8)
        {
            itemGainGroup.localScale = Vector3.Lerp(itemGainGroup.localScale, new Vector3(1f, 1f, 1f), Time.deltaTime * 15f);
        }

        if (victoryStep >= 6)
        {
            levelUpSkillGroup.localScale = Vector3.Lerp(levelUpSkillGroup.localScale, new Vector3(.3623f, .3623f, .3623f), Time.deltaTime * 15f);
            // The notice is parked out of view 1.25 s after a level-up sets the timer.
            if (levelUpSkillGainTimer > 0f)
            {
                levelUpSkillGainTimer -= Time.deltaTime;
                if (levelUpSkillGainTimer <= 0f)
                {
                    levelUpSkillGroup.localPosition = new Vector3(0f, 50f, 0f);
                }
            }
        }

        // All chaser lights go dark each frame; only the selected hero's queued special is relit
        // below.
        for (int i = 0; i < 3; i++)
        {
            chaserLights[i].enabled = false;
        }

        // A defeat drops the selection so the buttons shrink away.
        if (selectedHero != null && defeatStarted)
        {
            selectedHero = null;
        }

        if (selectedHero == null || DB.hideUI)
        {
            for (int i = 0; i < abilityButtons.Length; i++)
            {
                if (abilityButtons[i].localScale.x > 0f)
                {
                    // Dividing by Time.timeScale makes the speed follow real time, so buttons
                    // animate at full speed during the 0.1 slow-down. The scale snaps to 0 once
                    // below 0.01.
                    abilityButtons[i].localScale = Vector3.Lerp(abilityButtons[i].localScale, Vector3.zero, 20f * Time.deltaTime / Time.timeScale);
                    if (abilityButtons[i].localScale.x <= .01)
                    {
                        abilityButtons[i].localScale = Vector3.zero;
                    }
                }
            }
        }
        else
        {
            // Only the first coreSkillsAvailable buttons grow. A button above 1, left by a 1.55
            // press pop, shrinks back and snaps at 1.005.
            for (int i = 0; i < selectedHero.coreSkillsAvailable; i++)
            {
                if (abilityButtons[i].localScale.x < 1f)
                {
                    abilityButtons[i].localScale = Vector3.Lerp(abilityButtons[i].localScale, new Vector3(1f, 1f, 1f), 20f * Time.deltaTime / Time.timeScale);
                    if (abilityButtons[i].localScale.x >= .99)
                    {
                        abilityButtons[i].localScale = new Vector3(1f, 1f, 1f);
                    }
                }
                else if (abilityButtons[i].localScale.x > 1f)
                {
                    abilityButtons[i].localScale = Vector3.Lerp(abilityButtons[i].localScale, new Vector3(1f, 1f, 1f), 18f * Time.deltaTime / Time.timeScale);
                    if (abilityButtons[i].localScale.x <= 1.005)
                    {
                        abilityButtons[i].localScale = new Vector3(1f, 1f, 1f);
                    }
                }
            }
            // The queued special's chaser texture scrolls up by deltaTime and wraps past 1.
            if (selectedHero.queuedSpecial != -1)
            {
                chaserLights[selectedHero.queuedSpecial].enabled = true;
                float offsetLight = chaserLights[selectedHero.queuedSpecial].material.mainTextureOffset.y;
                offsetLight += Time.deltaTime;
                if (offsetLight > 1f)
                {
                    offsetLight -= 1f;
                }
                chaserLights[selectedHero.queuedSpecial].material.mainTextureOffset = new Vector2(0f, offsetLight);
            }
            // With no charges left, the shade height is 0.9 times the fraction of cooldown still
            // to go. For example, a cooldown of 10 with 4 recharged gives 0.6, so the height is
            // 0.54. The fraction is clamped at 0.
            for (int i = 0; i < selectedHero.specials.Length; i++)
            {
                if (selectedHero.actionList.actionList[selectedHero.specials[i]].charges == 0)
                {
                    float remainingCooldown = (selectedHero.actionList.actionList[selectedHero.specials[i]].cooldown.x - selectedHero.actionList.actionList[selectedHero.specials[i]].recharge) / selectedHero.actionList.actionList[selectedHero.specials[i]].cooldown.x;
                    if (remainingCooldown < 0f)
                    {
                        remainingCooldown = 0f;
                    }
                    abilityShades[i].localScale = new Vector3(abilityShades[i].localScale.x, .9f * remainingCooldown, abilityShades[i].localScale.z);
                }
                else
                {
                    abilityShades[i].localScale = new Vector3(abilityShades[i].localScale.x, 0f, abilityShades[i].localScale.z);
                }
            }
        }
        // Press flashes fade at 5 alpha per second of real time.
        for (int i = 0; i < abilityFlash.Length; i++)
        {
            if (abilityFlash[i].color.a > 0f)
            {
                float newAlpha = abilityFlash[i].color.a - 5f * Time.deltaTime / Time.timeScale;
                abilityFlash[i].color = new Color(1f, 1f, 1f, newAlpha);
            }
        }
    }

    /// <summary>
    /// Master-only pull stepper. It waits out spawnDelay, then spawns each group of the current
    /// pull when pullTime passes that group's timeDelay. After the last group it waits until no
    /// actor of the pull is alive, then advances the pull or starts the victory. A pull entry of -1
    /// stops spawning here.
    /// </summary>
    void SpawnEnemies()
    {
        if (spawnDelay <= 0f)
        {
            if (currentPull < DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls.Length)
            {
                if (DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls[currentPull] != -1)
                {
                    int activePull = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls[currentPull];
                    int activePullZone = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pullZones[currentPull];

                    pullTime += Time.deltaTime;

                    // timeDelay is measured from the start of the pull, so each later group needs
                    // a larger value.
                    if (currentSpawnGroup < DB.zones.zones[activePullZone].pulls[activePull].spawnGroups.Length && pullTime >= DB.zones.zones[activePullZone].pulls[activePull].spawnGroups[currentSpawnGroup].timeDelay)
                    {
                        for (int se = 0; se < DB.zones.zones[activePullZone].pulls[activePull].spawnGroups[currentSpawnGroup].enemies.Length; se++)
                        {
                            // Spawns use the group's side and the sentinel position (-1, -1, -1),
                            // which means the enemy's spawn type chooses where it appears.
                            spawnEnemy(DB.zones.zones[activePullZone].pulls[activePull].spawnGroups[currentSpawnGroup].enemies[se], DB.zones.zones[activePullZone].pulls[activePull].spawnGroups[currentSpawnGroup].rightSide, new Vector3(-1f, -1f, -1f));
                        }
                        currentSpawnGroup++;
                    }
                    else if (currentSpawnGroup >= DB.zones.zones[activePullZone].pulls[activePull].spawnGroups.Length)
                    {
                        // Any live actor still flagged activePull blocks the advance and refills
                        // the 0.08 s buffer.
                        bool nextPullRequirement = true;
                        for (int i = 0; i < actorList.Length; i++)
                        {
                            if (actorList[i] != null && actorList[i].activePull && actorList[i].health > 0f)
                            {
                                nextPullRequirement = false;
                                pullTimeBuffer = .08f;
                            }
                        }
                        // A cleared board first waits out the buffer, then any delayedVictory a
                        // boss spawn set. For example, a boss adds 5.5 s, so the pull ends about
                        // 5.58 s after the last kill.
                        if (nextPullRequirement && pullTimeBuffer > 0f)
                        {
                            pullTimeBuffer -= Time.deltaTime;
                        }
                        else if (nextPullRequirement && delayedVictory > 0f)
                        {
                            delayedVictory -= Time.deltaTime;
                        }
                        else if (nextPullRequirement && pullTimeBuffer <= 0f && delayedVictory <= 0f)
                        {
                            currentPull++;

                            // The progress bar shows the new pull only outside arena mode and only
                            // while it is within DB.pullCount.
                            if (currentPull < DB.pullCount && !DB.arenaMode)
                            {
                                photonView.RPC("progressBarShow", PhotonTargets.All, currentPull);
                            }

                            if (DB.arenaMode)
                            {
                                photonView.RPC("advanceArenaWave", PhotonTargets.All);
                            }
                            // Arena mode wraps back to the first pull, so the end check below sees
                            // pull 0 again rather than the end, and the run continues.
                            if (DB.arenaMode && currentPull >= DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls.Length)
                            {
                                currentPull = 0;
                            }
                            pullTimeBuffer = .08f;
                            currentSpawnGroup = 0;
                            pullTime = 0f;
                            // Clears every actor's activePull flag so the next pull's check starts
                            // fresh.
                            for (int i = 0; i < actorList.Length; i++)
                            {
                                if (actorList[i] != null)
                                {
                                    actorList[i].activePull = false;
                                }
                            }

                            // The quest ends when the index runs past the pulls or lands on a -1
                            // entry. The tutorial and a started defeat skip the victory; otherwise
                            // the next pull waits 1 to 2.5 s.
                            if (currentPull >= DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls.Length || (currentPull < DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls.Length && DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].pulls[currentPull] == -1))
                            {
                                if (!DB.tutorialMode && !defeatStarted)
                                {
                                    victoryStart();
                                }
                            }
                            else
                            {
                                spawnDelay = UnityEngine.Random.Range(1f, 2.5f);
                            }
                        }
                    }

                }
            }
        }
        else
        {
            spawnDelay -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Master sends the quest's reward type, amount, XP, base gold and level to all clients. The
    /// enchant goes as -1 and each client's victoryRPC fills it for item rewards.
    /// </summary>
    void victoryStart()
    {
        int theRewardType = (int)DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].reward;
        int theRewardAmount = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].rewardAmount;
        int theRewardEnchant = -1;
        int theXP = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].xpGain;
        int theBaseGold = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].baseGold;
        int theQuestLevel = DB.zones.zones[DB.activeZone].generatedQuests[DB.activeQuest].level;

        photonView.RPC("victoryRPC", PhotonTargets.All, theRewardType, theRewardAmount, theRewardEnchant, theXP, theBaseGold, theQuestLevel);

    }

    /// <summary>
    /// Arena ending: reward type 0 with no amount or gold, level 15, and the rounded XP gathered
    /// from waves. VictorySequence switches to its arena branch at step 8.
    /// </summary>
    void arenaVictoryStart()
    {
        int theRewardType = 0;
        int theRewardAmount = 0;
        int theRewardEnchant = -1;
        int theXP = Mathf.RoundToInt(totalArenaXP);
        int theBaseGold = 0;
        int theQuestLevel = 15;

        photonView.RPC("victoryRPC", PhotonTargets.All, theRewardType, theRewardAmount, theRewardEnchant, theXP, theBaseGold, theQuestLevel);

    }

    /// <summary>
    /// Starts the dot animation for the given pull on each client; the tutorial skips it. The pull
    /// number is at least 1, because SpawnEnemies sends it after advancing, so the dot before it
    /// exists.
    /// </summary>
    [PunRPC]
    void progressBarShow(int whatPullToShow)
    {
        if (!DB.tutorialMode)
        {
            progressBarSequenceTime = 0f;
            progressBarSequenceActive = true;
            progressBarSequencePull = whatPullToShow;
            progressBarSequenceStep = 0;
            for (int i = 0; i < progressDots.Length; i++)
            {
                if (progressDots[i] != null)
                {
                    progressDots[i].show = true;
                }
            }
        }
    }

    /// <summary>
    /// Runs on each client when a wave is cleared. It updates the record, raises arenaWave and
    /// buffs the enemies.
    /// </summary>
    [PunRPC]
    void advanceArenaWave()
    {
        // The check runs before the increment, so it compares the wave just cleared with the
        // stored record.
        if (arenaWave > DB.arenaRecord)
        {
            DB.arenaRecord = arenaWave;
            weSetArenaRecord = true;
        }

        arenaWave++;
        int levelsGained = 1;
        // The new wave number sets the buff: waves up to 5 give 1 level, 6 to 15 give 2, 16 to 25
        // give 3, 26 to 35 give 4, and later waves 5. For example, clearing wave 10 makes
        // arenaWave 11 and gives 2 levels.
        if (arenaWave > 35) { levelsGained = 5; }
        else if (arenaWave > 25) { levelsGained = 4; }
        else if (arenaWave > 15) { levelsGained = 3; }
        else if (arenaWave > 5) { levelsGained = 2; }

        // Every AI actor that is not a hero minion gains per-level weapon power and max health,
        // including pooled copies not yet spawned, so later waves start stronger. Current health
        // is not raised here.
        for (int i = 0; i < actorList.Length; i++)
        {
            if (actorList[i] != null && actorList[i].AI && !actorList[i].isHeroMinion)
            {
                int enemyIndex = (int)actorList[i].enemyType;
                actorList[i].stats.weaponPower += DB.enemies.enemies[enemyIndex].statsPerLevel.weaponPower * levelsGained;
                actorList[i].stats.maxHealth += DB.enemies.enemies[enemyIndex].statsPerLevel.maxHealth * levelsGained;
            }
        }
        arenaMobLevel += levelsGained;

        fadeWaveCounter = true;
        waveRewardStep = 1;
    }

    /// <summary>
    /// Timed dot hand-off. After 1 s the new pull's dot grows and the previous one stops and is
    /// marked cleared; 3 s later all dots hide and the step rests at 2.
    /// </summary>
    void progressBarSequence()
    {
        if (progressBarSequenceActive)
        {
            progressBarSequenceTime += Time.deltaTime;

            if (progressBarSequenceStep == 0 && progressBarSequenceTime >= 1f)
            {
                progressDots[progressBarSequencePull].grow = true;
                progressDots[progressBarSequencePull - 1].grow = false;
                progressDots[progressBarSequencePull - 1].cleared = true;
                progressBarSequenceStep++;
                progressBarSequenceTime = 0f;
            }
            if (progressBarSequenceStep == 1 && progressBarSequenceTime >= 3f)
            {
                progressBarSequenceStep = 2;
                progressBarSequenceTime = 0f;
                for (int i = 0; i < progressDots.Length; i++)
                {
                    if (progressDots[i] != null)
                    {
                        progressDots[i].show = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the victory on each client with the master's reward values. Item and boss rewards
    /// generate the item on this client, boss rewards with one extra rank. Input, selection, drag
    /// lines and frames are then shut down and VictorySequence begins at step 1.
    /// </summary>
    [PunRPC]
    void victoryRPC(int rewardType, int rewardAmount, int rewardEnchant, int XP, int baseGold, int theQuestLevel)
    {
        victoryRewardType = rewardType;
        victoryRewardAmount = rewardAmount;
        victoryEnchant = rewardEnchant;
        victoryXP = XP;
        victoryBaseGold = baseGold;

        if (victoryRewardType == (int)questReward.item)
        {
            itemInstance rewardItem = DB.generateItem(theQuestLevel, false, true, 30, 50);
            victoryRewardAmount = (int)rewardItem.id;
            victoryEnchant = rewardItem.rank;
        }
        else if (victoryRewardType == (int)questReward.bossReward)
        {
            itemInstance rewardItem = DB.generateItem(theQuestLevel, true, true, 40, 55);
            victoryRewardAmount = (int)rewardItem.id;
            victoryEnchant = rewardItem.rank + 1;
        }

        music.Stop();
        killInput = true;
        for (int i = 0; i < fingerInfo.Length; i++)
        {
            fingerInfo[i].hideLine();
        }
        for (int i = 0; i < partyFrames.Length; i++)
        {
            partyFrames[i].hide();
        }
        selectedHero = null;
        selectionEffect.endEffect();

        victorySequenceTime = 0f;
        victoryStep = 1;

        // A boss quest marks its zone's boss defeated; the first boss win in zone 4 also queues
        // the thanks scene.
        if (DB.bossQuest)
        {
            DB.zones.zones[DB.activeZone].bossDefeated = true;
        }
        if (DB.bossQuest && DB.activeZone == 4 && DB.thanksForPlaying == 0)
        {
            DB.thanksForPlaying = 1;
            thanksForPlayingScene = true;
        }
    }

    /// <summary>
    /// Starts the defeat on each client: same shutdown as a victory, then DefeatSequence runs from
    /// step 1.
    /// </summary>
    [PunRPC]
    void defeatRPC()
    {
        defeatStarted = true;
        music.Stop();
        killInput = true;
        for (int i = 0; i < fingerInfo.Length; i++)
        {
            fingerInfo[i].hideLine();
        }
        for (int i = 0; i < partyFrames.Length; i++)
        {
            partyFrames[i].hide();
        }
        selectedHero = null;
        selectionEffect.endEffect();
        defeatSequenceTime = 0f;
        defeatStep = 1;
    }

    /// <summary>
    /// Timed victory script: each branch fires once when the step matches and the time since
    /// victoryRPC passes its threshold, then moves the step on. Normal quests run steps 1 to 13, XP
    /// rewards detour through 50 and 51, and arena runs through 20 and 21. Steps 6 and 51 loop back
    /// to replay level-ups.
    /// </summary>
    void VictorySequence()
    {
        victorySequenceTime += Time.deltaTime;
        // victory music
        if (victoryStep == 1 && victorySequenceTime >= 1f)
        {
            // At 1 s, controllable heroes in slots 0 to 3 walk to their victory spots and drop
            // targets, every hero enters its ending state, and the victory music plays once.
            victoryStep += 1;

            for (int i = 0; i < actorList.Length; i++)
            {
                if (actorList[i] != null && actorList[i].controllable && actorList[i].isHero && i < 4)
                {
                    actorList[i].moveCommand(victoryPositions[i]);
                    actorList[i].myTarget = null;
                }
                if (actorList[i] != null && actorList[i].isHero)
                {
                    actorList[i].endingSequence = true;
                }
            }

            music.clip = (AudioClip)Resources.Load("Music/VICTORY2");
            music.volume = DB.masterVolume * DB.musicVolume;
            music.Play();
            music.loop = false;
        }
        // heroes stop, particle effect
        else if (victoryStep == 2 && victorySequenceTime >= 2f)
        {
            // At 2 s the victory effect plays above the board.
            victoryStep += 1;

            VictoryEffect.Play(new Vector3(0f, 1.75f, 0f), null, 1f);
        }
        // bar gets bigger, display stuff
        else if (victoryStep == 3 && victorySequenceTime >= 4.53f)
        {
            // At 4.53 s the XP frame shows the current level and fill fraction. Outside arena mode
            // the quest's base gold is paid, multiplied by 1 plus the party's bonusGold and capped
            // at 3. For example, 200 gold with bonuses of 0.3 and 0.5 pays 360.
            victoryStep += 1;

            xpBarFade[2].enabled = false;
            xpFrame.position = new Vector3(0f, 2.5f, 1.43f);
            if (DB.level < 30)
            {
                partyLevelText[0].text = "队伍等级. " + DB.level.ToString();
                partyLevelText[1].text = partyLevelText[0].text;
            }
            else
            {
                partyLevelText[0].text = "队伍最高等级";
                partyLevelText[1].text = partyLevelText[0].text;
            }
            xpFrame.localScale = new Vector3(3.5f, 3.5f, 3.5f);
            xpGainText[0].text = string.Empty;
            xpGainText[1].text = string.Empty;
            float xpFraction = (float)DB.xp / DB.xpTable[DB.level];
            xpBar.localScale = new Vector3(xpFraction, xpBar.localScale.y, xpBar.localScale.z);
            xpBarWhite.localScale = xpBar.localScale;

            if (!DB.arenaMode)
            {
                currencyGainGroup.position = new Vector3(0f, -1.67f, -2.54f);
                currencyGainIcon[0].sprite = currencyIcons[0];
                currencyGainIcon[1].sprite = currencyIcons[3];
                currencyGainTitle[0].text = "获得金币";
                currencyGainTitle[1].text = currencyGainTitle[0].text;
                float bonusMultiplier = 1f;
                for (int i = 0; i < 4; i++)
                {
                    if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusGold > 0f)
                    {
                        bonusMultiplier += actorList[i].stats.bonusGold;
                    }
                }
                if (bonusMultiplier > 3f)
                {
                    bonusMultiplier = 3f;
                }
                float tempNum = victoryBaseGold;
                tempNum *= bonusMultiplier;
                victoryBaseGold = (int)Mathf.Round(tempNum);
                DB.gold += victoryBaseGold;



                currencyGainText[0].text = victoryBaseGold.ToString();
                currencyGainText[1].text = currencyGainText[0].text;
                float offset = currencyGainTextBounds.bounds.max.x * .5f;
                currencyTextCentering.position = new Vector3(-offset, currencyTextCentering.position.y, currencyTextCentering.position.z);
                currencyGainGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            }
        }
        // xp gets bigger, display amount
        else if (victoryStep == 4 && victorySequenceTime >= 5.3f)
        {
            // At 5.3 s quest XP is multiplied by 1 plus the party's bonusXP, capped at 3, and by
            // 2.5 for boss rewards, then added to DB.xp. For example, 100 XP with a bonus of 0.2
            // on a boss pays 300.
            victoryStep += 1;

            float bonusMultiplier = 1f;
            for (int i = 0; i < 4; i++)
            {
                if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusXP > 0f)
                {
                    bonusMultiplier += actorList[i].stats.bonusXP;
                }
            }
            if (bonusMultiplier > 3f)
            {
                bonusMultiplier = 3f;
            }
            float tempNum = victoryXP;
            tempNum *= bonusMultiplier;
            if (victoryRewardType == (int)questReward.bossReward)
            {
                tempNum *= 2.5f;
            }
            victoryXP = (int)Mathf.Round(tempNum);
            DB.xp += victoryXP;
        }
        // white bar grows
        else if (victoryStep == 5 && victorySequenceTime >= 5.3f)
        {
            // Same threshold as step 4, so it runs on the next frame and shows the gain. If the
            // new XP reaches the level threshold the white bar fills and step 6 levels up;
            // otherwise the step jumps past 6 with the white bar at the new fraction.
            victoryStep += 1;

            xpGainDisplay.localScale = new Vector3(.0293f, .0293f, .0293f);
            xpGainText[0].text = "+" + victoryXP.ToString() + " 经验";
            xpGainText[1].text = xpGainText[0].text;
            xpBarFade[2].enabled = true;

            if (DB.xp >= DB.xpTable[DB.level])
            {
                xpBarWhite.localScale = new Vector3(1f, xpBar.localScale.y, xpBar.localScale.z);
            }
            else
            {
                victoryStep += 1;
                float xpFraction = (float)DB.xp / DB.xpTable[DB.level];
                xpBarWhite.localScale = new Vector3(xpFraction, xpBar.localScale.y, xpBar.localScale.z);
            }
        }
        // level up?
        else if (victoryStep == 6 && victorySequenceTime >= 5.5f)
        {
            // At 5.5 s one level is bought: the threshold is subtracted, the level rises unless
            // already 30, and the new level's skill points are granted and shown. If XP still
            // covers the next threshold, the step rewinds to 5 at 5.3 s to repeat. For example,
            // 250 XP against 100 then 120 gives two levels with 30 left.
            victoryStep += 1;

            DB.xp -= DB.xpTable[DB.level];
            globalSounds.Play(6);
            if (DB.level < 30)
            {
                DB.level += 1;
            }
            levelUpSkillGainTimer = 1.25f;
            levelUpSkillGroup.localPosition = new Vector3(0f, -.632f, 0f);
            int skillGain = DB.skillPointGainTable[DB.level];
            DB.skillPoints += skillGain;
            if (skillGain == 1)
            {
                levelUpSkillText[0].text = "+1 技能点";
            }
            else
            {
                levelUpSkillText[0].text = "+" + skillGain.ToString() + " 技能点";
            }
            levelUpSkillText[1].text = levelUpSkillText[0].text;
            float offset = levelUpSkillTextBound.bounds.max.x * .5f;
            levelUpSkillCenter.position = new Vector3(-offset, levelUpSkillCenter.position.y, levelUpSkillCenter.position.z);
            levelUpSkillGroup.localScale = new Vector3(.48f, .48f, .48f);

            if (DB.level < 30)
            {
                partyLevelText[0].text = "队伍等级 " + DB.level.ToString();
                partyLevelText[1].text = partyLevelText[0].text;
            }
            else
            {
                partyLevelText[0].text = "队伍最高等级";
                partyLevelText[1].text = partyLevelText[0].text;
            }

            xpBar.localScale = new Vector3(0f, xpBar.localScale.y, xpBar.localScale.z);

            if (DB.xp >= DB.xpTable[DB.level])
            {
                victoryStep = 5;
                victorySequenceTime = 5.3f;
                xpBarWhite.localScale = new Vector3(1f, xpBar.localScale.y, xpBar.localScale.z);
            }
            else
            {
                float xpFraction = (float)DB.xp / DB.xpTable[DB.level];
                xpBarWhite.localScale = new Vector3(xpFraction, xpBar.localScale.y, xpBar.localScale.z);
            }
        }
        // hide the xp bar unless xp is the reward, fade the currency display
        else if (victoryStep == 7 && victorySequenceTime >= 7.25f)
        {
            // At 7.25 s the currency card fades, and the XP bar hides unless XP is the quest
            // reward, whose display comes next.
            victoryStep += 1;

            if (victoryRewardType != (int)questReward.xp)
            {
                hideXPBar = true;
            }
            fadeCurrencyDisplay = true;
        }
        // reward display
        else if (victoryStep == 8 && victorySequenceTime >= 8.25f)
        {
            // At 8.25 s arena runs jump to step 20 and show the three totals. Other quests first
            // reset the currency and item cards to full alpha, then show and pay the quest reward
            // by type.
            victoryStep += 1;

            if (DB.arenaMode)
            {
                victoryStep = 20;
                arenaTotalsGroup.position = new Vector3(0f, .5f, 1.43f);
                arenaTotalsText[0].text = totalArenaGold.ToString();
                arenaTotalsText[1].text = arenaTotalsText[0].text;
                float offset = arenaTotalTextBounds[0].bounds.max.x * .5f;
                arenaTotalsTextCentering[0].position = new Vector3(-offset, arenaTotalsTextCentering[0].position.y, arenaTotalsTextCentering[0].position.z);

                arenaTotalsText[2].text = totalArenaCrystals.ToString();
                arenaTotalsText[3].text = arenaTotalsText[2].text;
                offset = arenaTotalTextBounds[1].bounds.max.x * .5f;
                arenaTotalsTextCentering[1].position = new Vector3(-offset, arenaTotalsTextCentering[1].position.y, arenaTotalsTextCentering[1].position.z);

                arenaTotalsText[4].text = totalArenaSkills.ToString();
                arenaTotalsText[5].text = arenaTotalsText[4].text;
                offset = arenaTotalTextBounds[2].bounds.max.x * .5f;
                arenaTotalsTextCentering[2].position = new Vector3(-offset, arenaTotalsTextCentering[2].position.y, arenaTotalsTextCentering[2].position.z);

                arenaTotalsGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            }
            else
            {
                currencyGainGroup.position = new Vector3(0f, 100f, -2.54f);
                fadeCurrencyDisplay = false;
                currencyTextCentering.position = new Vector3(0f, currencyTextCentering.position.y, currencyTextCentering.position.z);
                currencyGainIcon[0].color = new Color(currencyGainIcon[0].color.r, currencyGainIcon[0].color.g, currencyGainIcon[0].color.b, 1f);
                currencyGainIcon[1].color = new Color(currencyGainIcon[1].color.r, currencyGainIcon[1].color.g, currencyGainIcon[1].color.b, 1f);
                currencyGainTitle[0].color = currencyGainIcon[0].color;
                currencyGainTitle[1].color = new Color(currencyGainTitle[1].color.r, currencyGainTitle[1].color.g, currencyGainTitle[1].color.b, 1f);
                currencyGainText[0].color = currencyGainIcon[0].color;
                currencyGainText[1].color = currencyGainTitle[1].color;
                itemText[0].color = new Color(itemText[0].color.r, itemText[0].color.g, itemText[0].color.b, 1f);
                itemText[1].color = new Color(itemText[1].color.r, itemText[1].color.g, itemText[1].color.b, 1f);
                itemTextTitle[0].color = itemText[0].color;
                itemTextTitle[1].color = itemText[1].color;
                itemIcon.color = new Color(itemIcon.color.r, itemIcon.color.g, itemIcon.color.b, itemText[0].color.a);
                itemBorder.color = new Color(itemBorder.color.r, itemBorder.color.g, itemBorder.color.b, itemText[0].color.a);
                itemBackground.color = new Color(itemBackground.color.r, itemBackground.color.g, itemBackground.color.b, itemText[1].color.a);

                // Gold rewards use the same capped bonusGold multiplier as the base gold.
                if (victoryRewardType == (int)questReward.gold)
                {
                    currencyGainGroup.position = new Vector3(0f, 2.5f, 1.43f);
                    currencyGainIcon[0].sprite = currencyIcons[0];
                    currencyGainIcon[1].sprite = currencyIcons[3];
                    currencyGainTitle[0].text = "奖励金币!";
                    currencyGainTitle[1].text = currencyGainTitle[0].text;
                    float bonusMultiplier = 1f;
                    for (int i = 0; i < 4; i++)
                    {
                        if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusGold > 0f)
                        {
                            bonusMultiplier += actorList[i].stats.bonusGold;
                        }
                    }
                    if (bonusMultiplier > 3f)
                    {
                        bonusMultiplier = 3f;
                    }
                    float tempNum = victoryRewardAmount;
                    tempNum *= bonusMultiplier;
                    victoryRewardAmount = (int)Mathf.Round(tempNum);
                    DB.gold += victoryRewardAmount;



                    currencyGainText[0].text = victoryRewardAmount.ToString();
                    currencyGainText[1].text = currencyGainText[0].text;
                    float offset = currencyGainTextBounds.bounds.max.x * .5f;
                    currencyTextCentering.position = new Vector3(-offset, currencyTextCentering.position.y, currencyTextCentering.position.z);
                    currencyGainGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                }
                else if (victoryRewardType == (int)questReward.item || victoryRewardType == (int)questReward.bossReward)
                {
                    itemGainGroup.position = new Vector3(0f, 2.5f, 1.43f);
                    itemGainGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                    // Item rewards show the item name with a +rank suffix above rank 0, load the
                    // icon by name, and pick a border colour by rank. Trinkets need two ranks per
                    // colour, so trinket rank 3 matches a rank 2 item. Rank 0 leaves the border
                    // colour unchanged.
                    itemText[0].text = DB.items.items[victoryRewardAmount].itemName;
                    if (victoryEnchant > 0)
                    {
                        itemText[0].text = itemText[0].text + " +" + victoryEnchant.ToString();
                    }
                    itemText[1].text = itemText[0].text;

                    itemIcon.sprite = Resources.Load<Sprite>("ItemIcons/" + DB.items.items[victoryRewardAmount].icon);
                    if (victoryEnchant == 0)
                    {

                    }
                    else if ((victoryEnchant == 1 && DB.items.items[victoryRewardAmount].itemType != ItemType.trinket) || (victoryEnchant >= 1 && victoryEnchant <= 2 && DB.items.items[victoryRewardAmount].itemType == ItemType.trinket))
                    {
                        itemBorder.color = new Color(.125f, .718f, .109f);
                    }
                    else if ((victoryEnchant == 2 && DB.items.items[victoryRewardAmount].itemType != ItemType.trinket) || (victoryEnchant >= 3 && victoryEnchant <= 4 && DB.items.items[victoryRewardAmount].itemType == ItemType.trinket))
                    {
                        itemBorder.color = new Color(0f, .59f, .887f);
                    }
                    else if ((victoryEnchant == 3 && DB.items.items[victoryRewardAmount].itemType != ItemType.trinket) || (victoryEnchant >= 5 && victoryEnchant <= 6 && DB.items.items[victoryRewardAmount].itemType == ItemType.trinket))
                    {
                        itemBorder.color = new Color(.593f, .23f, .914f);
                    }
                    else if ((victoryEnchant == 4 && DB.items.items[victoryRewardAmount].itemType != ItemType.trinket) || (victoryEnchant >= 7 && victoryEnchant <= 8 && DB.items.items[victoryRewardAmount].itemType == ItemType.trinket))
                    {
                        itemBorder.color = new Color(.746f, .48f, 0f);
                    }
                    else if ((victoryEnchant >= 5 && DB.items.items[victoryRewardAmount].itemType != ItemType.trinket) || (victoryEnchant >= 9 && DB.items.items[victoryRewardAmount].itemType == ItemType.trinket))
                    {
                        itemBorder.color = new Color(.886f, .05f, .05f);
                    }

                    // The item goes into the first empty inventory slot, and the loop ends at that
                    // slot.
                    for (int i = 0; i < DB.inventory.Length; i++)
                    {
                        if (DB.inventory[i].id == itemID.empty)
                        {
                            DB.inventory[i].id = (itemID)victoryRewardAmount;
                            DB.inventory[i].rank = victoryEnchant;
                            i = DB.inventory.Length;
                        }
                    }
                }
                else if (victoryRewardType == (int)questReward.skillpoints)
                {
                    currencyGainGroup.position = new Vector3(0f, 2.5f, 1.43f);
                    currencyGainIcon[0].sprite = currencyIcons[1];
                    currencyGainIcon[1].sprite = currencyIcons[4];
                    currencyGainTitle[0].text = "获得技能点!";
                    currencyGainTitle[1].text = currencyGainTitle[0].text;
                    // Skill point rewards scale with the party's bonusXP, while crystal rewards
                    // below scale with bonusGold; both are capped at 3.
                    float bonusMultiplier = 1f;
                    for (int i = 0; i < 4; i++)
                    {
                        if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusXP > 0f)
                        {
                            bonusMultiplier += actorList[i].stats.bonusXP;
                        }
                    }
                    if (bonusMultiplier > 3f)
                    {
                        bonusMultiplier = 3f;
                    }
                    float tempNum = victoryRewardAmount;
                    tempNum *= bonusMultiplier;
                    victoryRewardAmount = (int)Mathf.Round(tempNum);
                    DB.skillPoints += victoryRewardAmount;

                    currencyGainText[0].text = victoryRewardAmount.ToString();
                    currencyGainText[1].text = currencyGainText[0].text;
                    float offset = currencyGainTextBounds.bounds.max.x * .5f;
                    currencyTextCentering.position = new Vector3(-offset, currencyTextCentering.position.y, currencyTextCentering.position.z);
                    currencyGainGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                }
                else if (victoryRewardType == (int)questReward.crystals)
                {
                    currencyGainGroup.position = new Vector3(0f, 2.5f, 1.43f);
                    currencyGainIcon[0].sprite = currencyIcons[2];
                    currencyGainIcon[1].sprite = currencyIcons[5];
                    currencyGainTitle[0].text = "获得水晶!";
                    currencyGainTitle[1].text = currencyGainTitle[0].text;
                    float bonusMultiplier = 1f;
                    for (int i = 0; i < 4; i++)
                    {
                        if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusGold > 0f)
                        {
                            bonusMultiplier += actorList[i].stats.bonusGold;
                        }
                    }
                    if (bonusMultiplier > 3f)
                    {
                        bonusMultiplier = 3f;
                    }
                    float tempNum = victoryRewardAmount;
                    tempNum *= bonusMultiplier;
                    victoryRewardAmount = (int)Mathf.Round(tempNum);
                    DB.crystals += victoryRewardAmount;

                    currencyGainText[0].text = victoryRewardAmount.ToString();
                    currencyGainText[1].text = currencyGainText[0].text;
                    float offset = currencyGainTextBounds.bounds.max.x * .5f;
                    currencyTextCentering.position = new Vector3(-offset, currencyTextCentering.position.y, currencyTextCentering.position.z);
                    currencyGainGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                }
                else if (victoryRewardType == (int)questReward.xp)
                {
                    // XP rewards add the boosted amount straight to DB.xp, move the bonus text
                    // into view, and detour to step 50 for the bar.
                    float bonusMultiplier = 1f;
                    for (int i = 0; i < 4; i++)
                    {
                        if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusXP > 0f)
                        {
                            bonusMultiplier += actorList[i].stats.bonusXP;
                        }
                    }
                    if (bonusMultiplier > 3f)
                    {
                        bonusMultiplier = 3f;
                    }
                    float tempNum = victoryRewardAmount;
                    tempNum *= bonusMultiplier;
                    victoryRewardAmount = (int)Mathf.Round(tempNum);
                    DB.xp += victoryRewardAmount;
                    xpGainText[0].text = "+" + victoryRewardAmount.ToString() + " xp";
                    xpGainText[1].text = xpGainText[0].text;

                    bonusXPText.localPosition = new Vector3(bonusXPText.localPosition.x, -.637f, bonusXPText.localPosition.z);
                    bonusXPText.localScale = new Vector3(.0293f, .0293f, .0293f);

                    victoryStep = 50;
                }
            }
        }
        else if (victoryStep == 50 && victorySequenceTime >= 8.25f)
        {
            // At 8.25 s the XP-reward bar fills to full if a level is reached, handing off to step
            // 51; otherwise it shows the new fraction and goes to step 9.
            victoryStep += 1;
            xpBarFade[2].enabled = true;

            if (DB.xp >= DB.xpTable[DB.level])
            {
                xpBarWhite.localScale = new Vector3(1f, xpBar.localScale.y, xpBar.localScale.z);
            }
            else
            {
                victoryStep = 9;
                float xpFraction = (float)DB.xp / DB.xpTable[DB.level];
                xpBarWhite.localScale = new Vector3(xpFraction, xpBar.localScale.y, xpBar.localScale.z);
            }
        }
        else if (victoryStep == 51 && victorySequenceTime >= 8.45f)
        {
            // At 8.45 s one level is bought as in step 6, with the notice placed lower. Enough
            // remaining XP steps back to 50 at 8.25 s to repeat; otherwise the sequence goes on to
            // step 9.
            DB.xp -= DB.xpTable[DB.level];
            globalSounds.Play(6);
            if (DB.level < 30)
            {
                DB.level += 1;
            }
            levelUpSkillGainTimer = 1.25f;
            levelUpSkillGroup.localPosition = new Vector3(0f, -.953f, 0f);
            int skillGain = DB.skillPointGainTable[DB.level];
            DB.skillPoints += skillGain;
            if (skillGain == 1)
            {
                levelUpSkillText[0].text = "+1 技能点";
            }
            else
            {
                levelUpSkillText[0].text = "+" + skillGain.ToString() + " 技能点";
            }
            levelUpSkillText[1].text = levelUpSkillText[0].text;
            float offset = levelUpSkillTextBound.bounds.max.x * .5f;
            levelUpSkillCenter.position = new Vector3(-offset, levelUpSkillCenter.position.y, levelUpSkillCenter.position.z);
            levelUpSkillGroup.localScale = new Vector3(.48f, .48f, .48f);

            if (DB.level < 30)
            {
                partyLevelText[0].text = "队伍等级. " + DB.level.ToString();
                partyLevelText[1].text = partyLevelText[0].text;
            }
            else
            {
                partyLevelText[0].text = "队伍最高等级";
                partyLevelText[1].text = partyLevelText[0].text;
            }

            xpBar.localScale = new Vector3(0f, xpBar.localScale.y, xpBar.localScale.z);

            if (DB.xp >= DB.xpTable[DB.level])
            {
                victoryStep -= 1;
                victorySequenceTime = 8.25f;
                xpBarWhite.localScale = new Vector3(1f, xpBar.localScale.y, xpBar.localScale.z);
            }
            else
            {
                victoryStep = 9;
                float xpFraction = (float)DB.xp / DB.xpTable[DB.level];
                xpBarWhite.localScale = new Vector3(xpFraction, xpBar.localScale.y, xpBar.localScale.z);
            }
        }
        else if (victoryStep == 20 && victorySequenceTime >= 9.2f)
        {
            // At 9.2 s the arena path shows waves cleared, one less than arenaWave because
            // arenaWave already points at the next wave.
            victoryStep += 1;

            wavesClearedText[0].text = "已清除波数: " + (arenaWave - 1).ToString();
            wavesClearedText[1].text = wavesClearedText[0].text;
            wavesClearedGroup.position = new Vector3(0f, -1.11f, -.66f);
            wavesClearedGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
        }
        else if (victoryStep == 21 && victorySequenceTime >= 9.5f)
        {
            // At 9.5 s a new record plays its sound and effect, then the arena path rejoins at
            // step 9.
            if (weSetArenaRecord)
            {
                globalSounds.Play(6);
                newRecordEffect.Play(new Vector3(0f, -.17f, -1.2205f), null, 1f);
            }

            victoryStep = 9;
        }
        // fade bar
        else if (victoryStep == 9 && victorySequenceTime >= 11f)
        {
            // At 11 s the remaining cards and bar fade out.
            victoryStep += 1;

            fadeCurrencyDisplay = true;
            hideXPBar = true;
        }
        // move heroes off screen
        else if (victoryStep == 10 && victorySequenceTime >= 12.45f)
        {
            // At 12.45 s heroes outside arena mode walk 30 units right of their victory spots.
            victoryStep += 1;

            if (!DB.arenaMode)
            {
                for (int i = 0; i < actorList.Length; i++)
                {
                    if (actorList[i] != null && actorList[i].controllable && actorList[i].isHero && i < 4)
                    {
                        actorList[i].moveCommand(victoryPositions[i] + new Vector3(30f, 0f, 0f));
                    }
                }
            }
        }
        // fade out
        else if (victoryStep == 11 && victorySequenceTime >= 13.2f)
        {
            // At 13.2 s the screen fades to black.
            victoryStep += 1;

            fade = true;
        }
        else if (victoryStep == 12 && victorySequenceTime >= 17f)
        {
            // At 17 s this client's network objects are destroyed.
            victoryStep += 1;

            clearNetObjects();
        }
        else if (victoryStep == 13 && victorySequenceTime >= 17.5f)
        {
            // At 17.5 s the save is written and the transfer scene loads with the main menu or
            // thanks scene as its target. A tutorialProgress of 111 becomes 200 here, while a
            // defeat sets 201.
            if (DB.tutorialProgress == 111)
            {
                DB.tutorialProgress = 200;
            }

            if (thanksForPlayingScene)
            {
                DB.transferLevel = "thanks";
            }
            else
            {
                DB.transferLevel = "mainmenu";
            }
            DB.writeSave("Slot" + DB.activeSave.ToString(), DB.generateSaveString(DB.playerName));
            PhotonNetwork.isMessageQueueRunning = false;
            SceneManager.LoadScene("transfer");
        }
    }

    /// <summary>
    /// Timed defeat script: effect and sound at 1.5 s, fade at 4.5 s, network cleanup at 7 s, then
    /// a save and return to the main menu through the transfer scene at 8 s.
    /// </summary>
    void DefeatSequence()
    {
        defeatSequenceTime += Time.deltaTime;
        // defeat effect
        if (defeatStep == 1 && defeatSequenceTime >= 1.5f)
        {
            defeatStep += 1;
            DefeatEffect.Play(new Vector3(0f, 1.75f, 0f), null, 1f);
            globalSounds.Play(7);
        }
        // fade out
        else if (defeatStep == 2 && defeatSequenceTime >= 4.5f)
        {
            defeatStep += 1;
            fade = true;
        }
        else if (defeatStep == 3 && defeatSequenceTime >= 7f)
        {
            defeatStep += 1;

            clearNetObjects();
        }
        else if (defeatStep == 4 && defeatSequenceTime >= 8f)
        {
            if (DB.tutorialProgress == 111)
            {
                DB.tutorialProgress = 201;
            }

            DB.transferLevel = "mainmenu";

            DB.writeSave("Slot" + DB.activeSave.ToString(), DB.generateSaveString(DB.playerName));
            PhotonNetwork.isMessageQueueRunning = false;
            SceneManager.LoadScene("transfer");
        }
    }

    /// <summary>
    /// Photon callback when another player leaves: this client also leaves with the disconnect
    /// notice set; OnDisconnectedFromPhoton does the save and scene change.
    /// </summary>
    public void OnPhotonPlayerDisconnected()
    {
        DB.transferLevel = "mainmenu";
        DB.announceDisconnect = true;
        DB.multiplayer = false;



        PhotonNetwork.Disconnect();

    }

    /// <summary>
    /// Photon callback on losing the connection. It saves, switches Photon to offline mode with a
    /// room named offline, and returns to the main menu through the transfer scene with the
    /// disconnect notice set.
    /// </summary>
    public void OnDisconnectedFromPhoton()
    {
        DB.writeSave("Slot" + DB.activeSave.ToString(), DB.generateSaveString(DB.playerName));
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("offline");
        DB.transferLevel = "mainmenu";
        DB.announceDisconnect = true;
        DB.multiplayer = false;
        SceneManager.LoadScene("transfer");
    }

    /// <summary>
    /// The master destroys the map; each client destroys the controllable actors in its actorList.
    /// </summary>
    void clearNetObjects()
    {
        if (PhotonNetwork.isMasterClient && activeBackground != null)
        {
            activeBackground.netDestroy();
        }
        for (int i = 0; i < actorList.Length; i++)
        {
            if (actorList[i] != null && actorList[i].controllable)
            {
                actorList[i].netDestroy();
            }
        }
    }

    /// <summary>
    /// Turns raw presses into commands. A touch on a hero starts a contact; moving past
    /// draggingThreshold makes it a drag toward an enemy, ally or ground point; releasing selects
    /// the hero or issues a move or target command. It also draws each drag's line and dot.
    /// </summary>
    void playerInput()
    {
        // Queued specials are tried first, so a special whose conditions just cleared fires before
        // new input is read.
        activateQueuedSpecials();

        if (selectedHero && selectedHero.health <= 0f)
        {
            selectedHero = null;
        }

        int numTouches = 0;
        int drawnFinger = 0;
        Vector2 tempTouchPosition = new Vector2(0f, 0f);
        // The two desktop platforms use the mouse as finger 0. Right-button dragging needs a
        // selected hero.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsPlayer)
        {
            if (Input.GetMouseButton(0) || (Input.GetMouseButton(1) && selectedHero != null))
            {
                numTouches = 1;
                tempTouchPosition = Input.mousePosition;
                drawnFinger = 0;
            }
            // A right-button press skips the touch phase: the selected hero becomes the contact,
            // the slot jumps straight to dragging, and the dot appears on the clamped ground
            // point.
            if (Input.GetMouseButtonDown(1) && selectedHero != null)
            {
                numTouches = 1;
                tempTouchPosition = Input.mousePosition;
                drawnFinger = 0;

                fingerInfo[drawnFinger].contactActor = selectedHero;
                fingerInfo[drawnFinger].state = 2;

                ray = cameraLens.ScreenPointToRay(tempTouchPosition);
                if (Physics.Raycast(ray, out hit, 60f, groundMask))
                {
                    fingerInfo[drawnFinger].releasePosition = new Vector3(hit.point.x, 0f, hit.point.z);
                    // Clamps the ground point inside borders. For example, a hit at (20, 0, 9)
                    // with z limits 5 and -5 and x limits 10 and -10 becomes (10, 0, 5).
                    if (fingerInfo[drawnFinger].releasePosition.z > borders[0].position.z)
                    {
                        fingerInfo[drawnFinger].releasePosition = new Vector3(fingerInfo[drawnFinger].releasePosition.x, 0f, borders[0].position.z);
                    }
                    else if (fingerInfo[drawnFinger].releasePosition.z < borders[1].position.z)
                    {
                        fingerInfo[drawnFinger].releasePosition = new Vector3(fingerInfo[drawnFinger].releasePosition.x, 0f, borders[1].position.z);
                    }
                    if (fingerInfo[drawnFinger].releasePosition.x > borders[2].position.x)
                    {
                        fingerInfo[drawnFinger].releasePosition = new Vector3(borders[2].position.x, 0f, fingerInfo[drawnFinger].releasePosition.z);
                    }
                    else if (fingerInfo[drawnFinger].releasePosition.x < borders[3].position.x)
                    {
                        fingerInfo[drawnFinger].releasePosition = new Vector3(borders[3].position.x, 0f, fingerInfo[drawnFinger].releasePosition.z);
                    }
                }
                fingerInfo[drawnFinger].myDot.position = fingerInfo[drawnFinger].releasePosition;
                fingerInfo[drawnFinger].myDot.localScale = new Vector3(.5f, .5f, .5f);
            }
        }
        else
        {
            // Touch devices handle at most five touches per frame.
            numTouches = Input.touchCount;
            if (numTouches > 5)
            {
                numTouches = 5;
            }
        }
        // Every slot starts the pass unseen; slots still unseen after the touches are read count
        // as released below.
        for (int i = 0; i < fingerInfo.Length; i++)
        {
            fingerInfo[i].activeThisFrame = false;
        }
        for (int i = 0; i < numTouches; i++)
        {
            bool startedDragging = false;
            if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsPlayer)
            {

                // On touch devices the slot is the touch's fingerId, so a finger keeps its slot
                // while other fingers come and go.
                drawnFinger = Input.GetTouch(i).fingerId;
                tempTouchPosition = Input.GetTouch(i).position;
            }
            // First frame of a touch: it records where it landed, then raycasts UI first. The
            // ability buttons act only with a hero selected, and a hit on pause toggles the menu.
            if (fingerInfo[drawnFinger].state == 0)
            {
                fingerInfo[drawnFinger].state = 1;
                fingerInfo[drawnFinger].contactPosition = tempTouchPosition;
                fingerInfo[drawnFinger].currentPosition = tempTouchPosition;
                fingerInfo[drawnFinger].activeThisFrame = true;
                ray = cameraLens.ScreenPointToRay(tempTouchPosition);
                if (Physics.Raycast(ray, out hit, 60f, UImask))
                {
                    Transform tempHitTransform = hit.transform;
                    if (selectedHero && tempHitTransform.name == "Ability1")
                    {
                        activateSpecial(0);
                    }
                    else if (selectedHero && tempHitTransform.name == "Ability2")
                    {
                        activateSpecial(1);
                    }
                    else if (selectedHero && tempHitTransform.name == "Ability3")
                    {
                        activateSpecial(2);
                    }
                    else if (tempHitTransform.name == "pause")
                    {
                        pauseMenu();
                    }
                }
                else if (Physics.Raycast(ray, out hit, 60f, controllableHeroes))
                {
                    // A hero hit directly, or through its party frame, becomes the contact; it
                    // flashes and plays a sound.
                    tempActor = hit.transform.GetComponent<Actor>();
                    if (tempActor == null)
                    {
                        PartyFrame tempPartyFrame = hit.transform.GetComponent<PartyFrame>();
                        if (tempPartyFrame != null)
                        {
                            tempActor = tempPartyFrame.linkedActor;
                        }
                    }
                    if (tempActor != null)
                    {
                        fingerInfo[drawnFinger].contactActor = tempActor;
                        tempActor.flash();
                        globalSounds.Play(0);
                    }
                }
            }
            else if (fingerInfo[drawnFinger].state == 1)
            {
                fingerInfo[drawnFinger].currentPosition = tempTouchPosition;
                fingerInfo[drawnFinger].activeThisFrame = true;
                // Moving the threshold distance from the contact point turns the touch into a drag
                // within the same frame.
                if (Vector2.Distance(fingerInfo[drawnFinger].currentPosition, fingerInfo[drawnFinger].contactPosition) >= draggingThreshold)
                {
                    fingerInfo[drawnFinger].state = 2;
                    startedDragging = true;
                }
            }

            //dragging
            if (fingerInfo[drawnFinger].state == 2)
            {
                fingerInfo[drawnFinger].currentPosition = tempTouchPosition;
                fingerInfo[drawnFinger].activeThisFrame = true;

                if (fingerInfo[drawnFinger].contactActor != null)
                {
                    // On the drag's first frame the dot starts at the hero so it can slide out to
                    // the target.
                    if (startedDragging)
                    {
                        fingerInfo[drawnFinger].myDot.position = fingerInfo[drawnFinger].contactActor.myTransform.position;
                        fingerInfo[drawnFinger].myDot.localScale = new Vector3(.5f, .5f, .5f);
                    }

                    ray = cameraLens.ScreenPointToRay(tempTouchPosition);

                    // Targets are tested in order: an enemy if the hero can target enemies, then
                    // an ally if allowed, then the ground. The flash plays only when the hovered
                    // actor changes.
                    if (fingerInfo[drawnFinger].contactActor.canTargetEnemies && Physics.Raycast(ray, out hit, 60f, enemyMask))
                    {
                        tempActor = hit.transform.GetComponent<Actor>();
                        if (fingerInfo[drawnFinger].releaseActor != tempActor)
                        {
                            tempActor.flash();
                            fingerInfo[drawnFinger].releaseActor = tempActor;
                        }
                    }
                    else if (fingerInfo[drawnFinger].contactActor.canTargetAllies && !targetAlliesDisabled && Physics.Raycast(ray, out hit, 60f, allyMask))
                    {
                        // Ally hits may land on a party frame, which stands in for its linked
                        // actor.
                        tempActor = hit.transform.GetComponent<Actor>();
                        if (tempActor == null)
                        {
                            PartyFrame tempPartyFrame = hit.transform.GetComponent<PartyFrame>();
                            tempActor = tempPartyFrame.linkedActor;
                        }

                        if (tempActor != null && fingerInfo[drawnFinger].releaseActor != tempActor)
                        {
                            tempActor.flash();
                            fingerInfo[drawnFinger].releaseActor = tempActor;
                        }
                    }
                    else if (Physics.Raycast(ray, out hit, 60f, groundMask))
                    {
                        // A ground hit clamps the point the same way as the right-button press and
                        // clears any hovered actor.
                        fingerInfo[drawnFinger].releasePosition = new Vector3(hit.point.x, 0f, hit.point.z);
                        if (fingerInfo[drawnFinger].releasePosition.z > borders[0].position.z)
                        {
                            fingerInfo[drawnFinger].releasePosition = new Vector3(fingerInfo[drawnFinger].releasePosition.x, 0f, borders[0].position.z);
                        }
                        else if (fingerInfo[drawnFinger].releasePosition.z < borders[1].position.z)
                        {
                            fingerInfo[drawnFinger].releasePosition = new Vector3(fingerInfo[drawnFinger].releasePosition.x, 0f, borders[1].position.z);
                        }
                        if (fingerInfo[drawnFinger].releasePosition.x > borders[2].position.x)
                        {
                            fingerInfo[drawnFinger].releasePosition = new Vector3(borders[2].position.x, 0f, fingerInfo[drawnFinger].releasePosition.z);
                        }
                        else if (fingerInfo[drawnFinger].releasePosition.x < borders[3].position.x)
                        {
                            fingerInfo[drawnFinger].releasePosition = new Vector3(borders[3].position.x, 0f, fingerInfo[drawnFinger].releasePosition.z);
                        }
                        fingerInfo[drawnFinger].releaseActor = null;
                    }
                }
            }
        }

        // Release handling plus line drawing for each slot.
        for (int i = 0; i < fingerInfo.Length; i++)
        {
            //releasing untouched
            if (!fingerInfo[i].activeThisFrame && fingerInfo[i].state == 1)
            {
                // A touch released before becoming a drag selects the touched hero unless the
                // tutorial has selection locked.
                if (fingerInfo[i].contactActor != null && !selectionDisabled)
                {
                    selectHero(fingerInfo[i].contactActor);
                }
                fingerInfo[i].state = 0;
                fingerInfo[i].contactActor = null;
            }
            //released after dragging
            else if (!fingerInfo[i].activeThisFrame && fingerInfo[i].state == 2)
            {
                if (fingerInfo[i].contactActor != null)
                {
                    // Releasing over ground issues a move, puffs the line and dot larger for the
                    // fade-out, and plays the move sound.
                    if (fingerInfo[i].releaseActor == null)
                    {
                        fingerInfo[i].contactActor.moveCommand(fingerInfo[i].releasePosition);
                        fingerInfo[i].myLine.localScale = new Vector3(3.4f, fingerInfo[i].myLine.localScale.y, fingerInfo[i].myLine.localScale.z);
                        fingerInfo[i].myDot.localScale = new Vector3(1.7f, 1.7f, 1.7f);
                        globalSounds.Play(1);
                    }
                    else
                    {
                        // Releasing over an actor issues a target command. A hero target plays the
                        // heal marker and anything else the attack marker.
                        fingerInfo[i].contactActor.targetCommand(fingerInfo[i].releaseActor);
                        if (fingerInfo[i].releaseActor.isHero)
                        {
                            selectionEffectHeal.Play(fingerInfo[i].releaseActor.myTransform.position, fingerInfo[i].releaseActor.myTransform, 1f);
                        }
                        else
                        {
                            selectionEffectAttack.Play(fingerInfo[i].releaseActor.myTransform.position, fingerInfo[i].releaseActor.myTransform, 1f);
                        }
                        globalSounds.Play(3);
                    }
                }

                // Released slots return to idle. The line and dot then shrink through the hide
                // branch below.
                fingerInfo[i].state = 0;
                fingerInfo[i].contactActor = null;
            }


            //show line
            if (fingerInfo[i].state == 2 && fingerInfo[i].contactActor != null && fingerInfo[i].releaseActor == null)
            {
                // Ground drags use the plain line and dot sprites; they are swapped only when
                // needed.
                if (fingerInfo[i].myLineRend.sprite != lineSprite)
                {
                    fingerInfo[i].myLineRend.sprite = lineSprite;
                    fingerInfo[i].myDotRend.sprite = dotSprite;
                }

                // The dot eases toward the target at real-time speed and the line starts at the
                // dragging hero.
                fingerInfo[i].myDot.position = Vector3.Lerp(fingerInfo[i].myDot.position, fingerInfo[i].releasePosition, 20f * Time.deltaTime / Time.timeScale);
                fingerInfo[i].myLine.position = fingerInfo[i].contactActor.myTransform.position;

                //Get the Angle

                Vector3 relativePos = fingerInfo[i].myDot.position - fingerInfo[i].myLine.position;

                Vector3 fwd = new Vector3(0f, 0f, 1f);

                // Vector3.Angle gives 0 to 180 degrees from +z, so the sign is flipped when the
                // dot lies to the right. For example, a dot at (1, 0, 1) from the hero gives 45,
                // then -45.
                float angle = Vector3.Angle(relativePos, fwd);
                if (fingerInfo[i].myDot.position.x > fingerInfo[i].myLine.position.x)
                {
                    angle *= -1f;
                }

                fingerInfo[i].myLine.localEulerAngles = new Vector3(90f, 0f, angle);

                // The sprite's y scale equals the world distance, so the line reaches the dot.
                float lineLength = Vector3.Distance(fingerInfo[i].myLine.position, fingerInfo[i].myDot.position);
                fingerInfo[i].myLine.localScale = new Vector3(.8f, lineLength, 1f);

                fingerInfo[i].myDot.localScale = Vector3.Lerp(fingerInfo[i].myDot.localScale, new Vector3(.5f, .5f, .5f), 14f * Time.deltaTime / Time.timeScale);
            }
            else if (fingerInfo[i].state == 2 && fingerInfo[i].contactActor != null && fingerInfo[i].releaseActor != null)
            {
                // Ally targets use the ally line sprite. The width is set to 5 once on the switch
                // and eases toward 2, and the dot grows toward full size on the target.
                if (fingerInfo[i].releaseActor.isHero)
                {
                    if (fingerInfo[i].myLineRend.sprite != allyLineSprite)
                    {
                        fingerInfo[i].myLineRend.sprite = allyLineSprite;
                        fingerInfo[i].myDotRend.sprite = dotSprite;
                        fingerInfo[i].myLine.localScale = new Vector3(5f, fingerInfo[i].myLine.localScale.y, 1f);
                    }

                    fingerInfo[i].myDot.position = Vector3.Lerp(fingerInfo[i].myDot.position, fingerInfo[i].releaseActor.myTransform.position, 20f * Time.deltaTime / Time.timeScale);
                    fingerInfo[i].myLine.position = fingerInfo[i].contactActor.myTransform.position;

                    //Get the Angle

                    Vector3 relativePos = fingerInfo[i].myDot.position - fingerInfo[i].myLine.position;

                    Vector3 fwd = new Vector3(0f, 0f, 1f);

                    float angle = Vector3.Angle(relativePos, fwd);
                    if (fingerInfo[i].myDot.position.x > fingerInfo[i].myLine.position.x)
                    {
                        angle *= -1f;
                    }

                    fingerInfo[i].myLine.localEulerAngles = new Vector3(90f, 0f, angle);

                    float lineLength = Vector3.Distance(fingerInfo[i].myLine.position, fingerInfo[i].myDot.position);
                    fingerInfo[i].myLine.localScale = new Vector3(Mathf.Lerp(fingerInfo[i].myLine.localScale.x, 2f, 8f * Time.deltaTime / Time.timeScale), lineLength, 1f);
                    fingerInfo[i].myDot.localScale = Vector3.Lerp(fingerInfo[i].myDot.localScale, new Vector3(1f, 1f, 1f), 14f * Time.deltaTime / Time.timeScale);
                }
                else
                {
                    // Enemy targets follow the same layout with the enemy line and dot sprites.
                    if (fingerInfo[i].myLineRend.sprite != enemyLineSprite)
                    {
                        fingerInfo[i].myLineRend.sprite = enemyLineSprite;
                        fingerInfo[i].myDotRend.sprite = enemyDotSprite;
                        fingerInfo[i].myLine.localScale = new Vector3(5f, fingerInfo[i].myLine.localScale.y, 1f);
                    }

                    fingerInfo[i].myDot.position = Vector3.Lerp(fingerInfo[i].myDot.position, fingerInfo[i].releaseActor.myTransform.position, 20f * Time.deltaTime / Time.timeScale);
                    fingerInfo[i].myLine.position = fingerInfo[i].contactActor.myTransform.position;

                    //Get the Angle

                    Vector3 relativePos = fingerInfo[i].myDot.position - fingerInfo[i].myLine.position;

                    Vector3 fwd = new Vector3(0f, 0f, 1f);

                    float angle = Vector3.Angle(relativePos, fwd);
                    if (fingerInfo[i].myDot.position.x > fingerInfo[i].myLine.position.x)
                    {
                        angle *= -1f;
                    }

                    fingerInfo[i].myLine.localEulerAngles = new Vector3(90f, 0f, angle);

                    float lineLength = Vector3.Distance(fingerInfo[i].myLine.position, fingerInfo[i].myDot.position);
                    fingerInfo[i].myLine.localScale = new Vector3(Mathf.Lerp(fingerInfo[i].myLine.localScale.x, 2f, 8f * Time.deltaTime / Time.timeScale), lineLength, 1f);
                    fingerInfo[i].myDot.localScale = Vector3.Lerp(fingerInfo[i].myDot.localScale, new Vector3(1f, 1f, 1f), 14f * Time.deltaTime / Time.timeScale);
                }
            }

            //hide line
            else
            {
                // An idle slot whose line is still wider than 0.1 keeps shrinking, and continue
                // skips the parking below until it is thin enough.
                if (fingerInfo[i].state == 0)
                {
                    if (fingerInfo[i].myLine.localScale.x > .1f)
                    {
                        float grow = fingerInfo[i].myLine.localScale.x;
                        grow = Mathf.Lerp(grow, 0f, 15f * Time.deltaTime / Time.timeScale);
                        fingerInfo[i].myLine.localScale = new Vector3(grow, fingerInfo[i].myLine.localScale.y, fingerInfo[i].myLine.localScale.z);
                        fingerInfo[i].myDot.localScale = Vector3.Lerp(fingerInfo[i].myDot.localScale, Vector3.zero, 15f * Time.deltaTime / Time.timeScale);
                        continue;
                    }
                }
                // Parks the line and dot at x -100 once, the spot hideLine also uses.
                if (fingerInfo[i].myLine.position.x != -100f)
                {
                    fingerInfo[i].myLine.position = new Vector3(-100f, 0f, 0f);
                    fingerInfo[i].myDot.position = new Vector3(-100f, 0f, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Counted on each client from every client's one-shot broadcast, this client included.
    /// </summary>
    [PunRPC]
    void ReadyUp()
    {
        readyPlayers += 1;
    }

    /// <summary>
    /// Stores the track the master chose; the tutorial always uses track 0.
    /// </summary>
    [PunRPC]
    void selectMusicTrack(int whichTrack)
    {
        if (DB.tutorialMode)
        {
            DB.activeMusicTrack = 0;
        }
        else
        {
            DB.activeMusicTrack = whichTrack;
        }
    }

    /// <summary>
    /// Ready once as many ReadyUp calls have arrived as there are players in the room.
    /// </summary>
    void waitForReadySignal()
    {
        if (readyPlayers >= PhotonNetwork.playerList.Length)
        {
            allPlayersReady = true;
        }
    }

    /// <summary>
    /// Rebuilds actorList from every object tagged Actor. Heroes come first, grouped by myPlayerID
    /// from 1 up to the highest hero's ID (at least 4), then hero minions, then all other actors.
    /// It then places controllable heroes, fills the quick-select list and links the party frames.
    /// For example, players 1 and 2 with two heroes each fill slots 0 to 3 in that order.
    /// </summary>
    void buildHeroList()
    {

        GameObject[] theActors = GameObject.FindGameObjectsWithTag("Actor");
        actorList = new Actor[theActors.Length];
        int nextAvailable = 0;
        Actor theActor;
        int highestPlayerID = 4;

        for (int i = 0; i < theActors.Length; i++)
        {
            theActor = theActors[i].GetComponent<Actor>();
            if (theActor.myPlayerID > highestPlayerID && theActor.isHero)
            {
                highestPlayerID = theActor.myPlayerID;
            }
        }
        for (int j = 1; j <= highestPlayerID; j++)
        {
            for (int i = 0; i < theActors.Length; i++)
            {
                theActor = theActors[i].GetComponent<Actor>();

                if (theActor.myPlayerID == j && theActor.isHero)
                {
                    actorList[nextAvailable] = theActor;
                    nextAvailable += 1;
                }
            }
        }
        for (int i = 0; i < theActors.Length; i++)
        {
            theActor = theActors[i].GetComponent<Actor>();
            if (theActor != null && theActor.isHeroMinion)
            {
                actorList[nextAvailable] = theActor;
                nextAvailable += 1;
            }
        }

        // Marks the boundary the spawn code uses when choosing random hero or minion targets.
        highestHeroOrMinion = nextAvailable;

        for (int i = 0; i < theActors.Length; i++)
        {
            theActor = theActors[i].GetComponent<Actor>();
            if (theActor != null && !theActor.isHero && !theActor.isHeroMinion)
            {

                actorList[nextAvailable] = theActor;
                nextAvailable += 1;
            }
        }

        // Controllable heroes in slots 0 to 3 start 12 units left of their start positions and
        // walk in; the tutorial shifts them 2 units in z. Heroes beyond slot 3 go to the origin.
        int quickSelectCount = 0;
        for (int n = 0; n < actorList.Length; n++)
        {
            if (actorList[n] != null && actorList[n].controllable && actorList[n].isHero)
            {
                Vector3 add = new Vector3(0f, 0f, 0f);
                if (DB.tutorialMode)
                {
                    add += new Vector3(0f, 0f, 2f);
                }
                if (n < 4)
                {
                    actorList[n].myTransform.position = startPositions[n].position - new Vector3(12f, 0f, 0f) + add;
                    actorList[n].moveCommand(startPositions[n].position + add);
                }
                else
                {
                    actorList[n].myTransform.position = new Vector3(0f, 0f, 0f);
                }

                heroQuickSelect[quickSelectCount] = actorList[n];
                quickSelectCount += 1;
            }
        }

        // Health links are resolved only after the whole list exists.
        for (int o = 0; o < actorList.Length; o++)
        {
            if (actorList[o] != null)
            {
                actorList[o].findHealthLinks();
            }
        }

        // Frames show only in UIstyle 1 outside the tutorial. Frames of controllable heroes are
        // moved to layer 8, and the rest are hidden.
        for (int i = 0; i < 4; i++)
        {
            if (actorList.Length > i && actorList[i] != null)
            {
                if (actorList[i].isHero && DB.UIstyle == 1 && !DB.tutorialMode)
                {
                    partyFrames[i].portrait.sprite = actorList[i].myPartyFramePortrait;
                    partyFrames[i].linkedActor = actorList[i];
                    partyFrames[i].deselect();
                    if (actorList[i].controllable)
                    {
                        partyFrames[i].gameObject.layer = 8;
                    }
                }
                else
                {
                    partyFrames[i].hide();
                }
            }
        }
    }

    /// <summary>
    /// While fade is set, the fader shows and its alpha rises 0.5 per second, reaching black in 2
    /// s; in the tutorial the music fades with it. When cleared, the alpha falls 1 per second and
    /// the fader switches off at 0.
    /// </summary>
    void faderAnimation()
    {
        if (fade)
        {
            if (!fader.enabled)
            {
                fader.enabled = true;
            }
            if (fader.material.color.a < 1f)
            {
                float alpha = fader.material.color.a;
                alpha += Time.deltaTime * .5f;
                fader.material.color = new Color(0f, 0f, 0f, alpha);
            }
            if (DB.tutorialMode)
            {
                music.volume -= Time.deltaTime * (DB.masterVolume * DB.musicVolume * DB.musicPool[DB.activeMusicTrack].volumeAdjust);
            }
        }
        else if (fader.material.color.a > 0f)
        {
            float alpha = fader.material.color.a;
            alpha -= Time.deltaTime;
            fader.material.color = new Color(0f, 0f, 0f, alpha);
            if (fader.material.color.a <= 0f)
            {
                fader.enabled = false;
            }
        }
    }

    /// <summary>
    /// Loads the chosen track by path and applies the master and music volumes times the track's
    /// own adjustment.
    /// </summary>
    void startMusic()
    {
        music.clip = (AudioClip)Resources.Load("Music/" + DB.musicPool[DB.activeMusicTrack].thePath);
        music.volume = DB.masterVolume * DB.musicVolume * DB.musicPool[DB.activeMusicTrack].volumeAdjust;
        music.Play();
    }

    //all sounds logic
    public void PlaySound(AudioClip whichClip, float Volume, float Pitch)
    {
        // Plays the clip on the next speaker in turn. Loudness is the given volume times the
        // master and effects volumes times 0.85; for example 1 with a master of 1 and effects of
        // 0.8 gives 0.68.
        speakers[nextSpeaker].pitch = Pitch;
        speakers[nextSpeaker].PlayOneShot(whichClip, Volume * DB.masterVolume * DB.SFXVolume * .85f);
        nextSpeaker++;
        if (nextSpeaker >= speakers.Length)
        {
            nextSpeaker = 0;
        }
    }

    //other stuff

    public void selectHero(Actor theHero)
    {
        // Selecting a new hero plays a sound and the selection marker, shows its health bar, swaps
        // in its current icon set, and restarts the buttons from scale 0. Only the first
        // coreSkillsAvailable buttons get colliders. Reselecting the same hero does nothing.
        if (selectedHero != theHero)
        {
            globalSounds.Play(5);
            selectedHero = theHero;
            selectionEffect.Play(selectedHero.myTransform.position, selectedHero.myTransform, 1f);
            selectedHero.myHealthBar.show();
            for (int i = 0; i < 3; i++)
            {
                if (selectedHero.activeIconSet == 0)
                {
                    abilityButtonRenderers[i].sprite = selectedHero.abilityIcons[i];
                }
                else if (selectedHero.activeIconSet == 1)
                {
                    abilityButtonRenderers[i].sprite = selectedHero.abilityIcons2[i];
                }
                abilityButtons[i].localScale = new Vector3(0f, 0f, 0f);
                if (selectedHero.coreSkillsAvailable > i)
                {
                    abilityColliders[i].enabled = true;
                }
                else
                {
                    abilityColliders[i].enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the button icons when the selected hero switches icon sets.
    /// </summary>
    public void updateAbilityIcons()
    {
        if (selectedHero != null)
        {
            for (int i = 0; i < 3; i++)
            {
                if (selectedHero.activeIconSet == 0)
                {
                    abilityButtonRenderers[i].sprite = selectedHero.abilityIcons[i];
                }
                else if (selectedHero.activeIconSet == 1)
                {
                    abilityButtonRenderers[i].sprite = selectedHero.abilityIcons2[i];
                }
            }
        }
    }

    /// <summary>
    /// Editor-only keys: minus and equals toggle slow motion, and l jumps the music to 5 s before
    /// its end.
    /// </summary>
    void DebugTools()
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            if (Input.GetKeyDown("-"))
            {
                slowmo = true;
            }
            if (Input.GetKeyDown("="))
            {
                slowmo = false;
            }

            if (Input.GetKeyDown("l"))
            {
                music.time = music.clip.length - 5f;
            }

        }
    }

    /// <summary>
    /// Keyboard controls: 1 to 4 pick quick-select heroes, q/w/e press the three abilities of the
    /// selected hero, and s saves a screenshot at three times screen size.
    /// </summary>
    void PCInput()
    {
        if (Input.GetKeyDown("1"))
        {
            selectHero(heroQuickSelect[0]);
        }
        if (Input.GetKeyDown("2") && heroQuickSelect[1] != null)
        {
            selectHero(heroQuickSelect[1]);
        }
        if (Input.GetKeyDown("3") && heroQuickSelect[2] != null)
        {
            selectHero(heroQuickSelect[2]);
        }
        if (Input.GetKeyDown("4") && heroQuickSelect[3] != null)
        {
            selectHero(heroQuickSelect[3]);
        }
        if (selectedHero != null)
        {
            if (Input.GetKeyDown("q"))
            {
                activateSpecial(0);
            }
            if (Input.GetKeyDown("w"))
            {
                activateSpecial(1);
            }
            if (Input.GetKeyDown("e"))
            {
                activateSpecial(2);
            }
        }
        if (Input.GetKeyDown("s"))
        {
            ScreenCapture.CaptureScreenshot("Screenshot.png", 3);
        }
    }

    /// <summary>
    /// Master-side spawn of one pooled enemy. It takes the first unused copy of the type, derives
    /// its start position, optional move point and target from the type's spawn style, and sends
    /// executeSpawn to all clients. When every copy of the type is in use, nothing spawns.
    /// </summary>
    void spawnEnemy(enemyID whichEnemy, bool rightSide, Vector3 forcePosition)
    {
        for (int i = 0; i < actorList.Length; i++)
        {
            // The scan takes the first actor of the type not in use and stops after it by pushing
            // i past the end.
            if (!actorList[i].inUse && actorList[i].enemyType == whichEnemy)
            {
                // Clients find the actor by its Photon view ID.
                int spawnedActorID = actorList[i].photonView.viewID;

                int assignTargetID = 0;
                float startX = 0f;
                float startZ = 0f;
                float moveX = 0f;
                float moveZ = 0f;

                // Bat-style spawns start at a random point inside the right half, kept 2 units
                // from the right and lower edges. For example, a right border at 10 gives x from 0
                // to 8, and the left side negates it.
                if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.bat)
                {
                    startX = UnityEngine.Random.Range(0f, borders[2].position.x - 2f);
                    startZ = UnityEngine.Random.Range(borders[1].position.z + 2f, borders[0].position.z);

                    if (!rightSide)
                    {
                        startX = startX * -1f;
                    }

                    // A random target is drawn only after confirming that a live, in-use hero or
                    // minion exists below highestHeroOrMinion, so the draw loop has something to
                    // find. Otherwise the target ID is -1.
                    bool validSpawnTarget = false;
                    for (int l = 0; l < highestHeroOrMinion; l++)
                    {
                        if (actorList[l] != null && actorList[l].health > 0f && actorList[l].inUse)
                        {
                            if (actorList[l].isHero || actorList[l].isHeroMinion)
                            {
                                validSpawnTarget = true;
                                l = highestHeroOrMinion;
                            }
                        }
                    }

                    if (validSpawnTarget)
                    {
                        bool targetFound = false;
                        while (!targetFound)
                        {
                            int randomTarget = UnityEngine.Random.Range(0, highestHeroOrMinion);
                            if (actorList[randomTarget] != null && actorList[randomTarget].health > 0f && actorList[randomTarget].inUse)
                            {
                                assignTargetID = actorList[randomTarget].photonView.viewID;
                                targetFound = true;
                            }
                        }
                    }
                    else
                    {
                        assignTargetID = -1;
                    }

                    // In the tutorial bats appear 4 units left of actorList[0] and target it.
                    if (DB.tutorialMode)
                    {
                        startX = actorList[0].myTransform.position.x - 4f;
                        startZ = actorList[0].myTransform.position.z;
                        assignTargetID = actorList[0].photonView.viewID;
                    }
                }
                else if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.ratmancer)
                {
                    // Ratmancer, dark knight, dark mage and dark rogue styles each use a fixed
                    // start point with the same random live target pick.
                    startX = 4.5f;
                    startZ = -1f;

                    bool validSpawnTarget = false;
                    for (int l = 0; l < highestHeroOrMinion; l++)
                    {
                        if (actorList[l] != null && actorList[l].health > 0f && actorList[l].inUse)
                        {
                            if (actorList[l].isHero || actorList[l].isHeroMinion)
                            {
                                validSpawnTarget = true;
                                l = highestHeroOrMinion;
                            }
                        }
                    }

                    if (validSpawnTarget)
                    {
                        bool targetFound = false;
                        while (!targetFound)
                        {
                            int randomTarget = UnityEngine.Random.Range(0, highestHeroOrMinion);
                            if (actorList[randomTarget] != null && actorList[randomTarget].health > 0f && actorList[randomTarget].inUse)
                            {
                                assignTargetID = actorList[randomTarget].photonView.viewID;
                                targetFound = true;
                            }
                        }
                    }
                    else
                    {
                        assignTargetID = -1;
                    }
                }
                else if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.darkknight)
                {
                    startX = 3.95f;
                    startZ = -1.75f;

                    bool validSpawnTarget = false;
                    for (int l = 0; l < highestHeroOrMinion; l++)
                    {
                        if (actorList[l] != null && actorList[l].health > 0f && actorList[l].inUse)
                        {
                            if (actorList[l].isHero || actorList[l].isHeroMinion)
                            {
                                validSpawnTarget = true;
                                l = highestHeroOrMinion;
                            }
                        }
                    }

                    if (validSpawnTarget)
                    {
                        bool targetFound = false;
                        while (!targetFound)
                        {
                            int randomTarget = UnityEngine.Random.Range(0, highestHeroOrMinion);
                            if (actorList[randomTarget] != null && actorList[randomTarget].health > 0f && actorList[randomTarget].inUse)
                            {
                                assignTargetID = actorList[randomTarget].photonView.viewID;
                                targetFound = true;
                            }
                        }
                    }
                    else
                    {
                        assignTargetID = -1;
                    }
                }
                else if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.darkmage)
                {
                    startX = 7.28f;
                    startZ = -4.82f;

                    bool validSpawnTarget = false;
                    for (int l = 0; l < highestHeroOrMinion; l++)
                    {
                        if (actorList[l] != null && actorList[l].health > 0f && actorList[l].inUse)
                        {
                            if (actorList[l].isHero || actorList[l].isHeroMinion)
                            {
                                validSpawnTarget = true;
                                l = highestHeroOrMinion;
                            }
                        }
                    }

                    if (validSpawnTarget)
                    {
                        bool targetFound = false;
                        while (!targetFound)
                        {
                            int randomTarget = UnityEngine.Random.Range(0, highestHeroOrMinion);
                            if (actorList[randomTarget] != null && actorList[randomTarget].health > 0f && actorList[randomTarget].inUse)
                            {
                                assignTargetID = actorList[randomTarget].photonView.viewID;
                                targetFound = true;
                            }
                        }
                    }
                    else
                    {
                        assignTargetID = -1;
                    }
                }
                else if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.darkrogue)
                {
                    startX = 7.90f;
                    startZ = 1f;

                    bool validSpawnTarget = false;
                    for (int l = 0; l < highestHeroOrMinion; l++)
                    {
                        if (actorList[l] != null && actorList[l].health > 0f && actorList[l].inUse)
                        {
                            if (actorList[l].isHero || actorList[l].isHeroMinion)
                            {
                                validSpawnTarget = true;
                                l = highestHeroOrMinion;
                            }
                        }
                    }

                    if (validSpawnTarget)
                    {
                        bool targetFound = false;
                        while (!targetFound)
                        {
                            int randomTarget = UnityEngine.Random.Range(0, highestHeroOrMinion);
                            if (actorList[randomTarget] != null && actorList[randomTarget].health > 0f && actorList[randomTarget].inUse)
                            {
                                assignTargetID = actorList[randomTarget].photonView.viewID;
                                targetFound = true;
                            }
                        }
                    }
                    else
                    {
                        assignTargetID = -1;
                    }
                }
                else if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.dummy)
                {
                    // Dummy spawns stand at a fixed point and target actorList[0].
                    startX = -1f;
                    startZ = -1.5f;
                    assignTargetID = actorList[0].photonView.viewID;
                }
                else if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.spirit)
                {
                    // Spirit spawns use the bat placement and list themselves as their own target.
                    startX = UnityEngine.Random.Range(0f, borders[2].position.x - 2f);
                    startZ = UnityEngine.Random.Range(borders[1].position.z + 2f, borders[0].position.z);

                    if (!rightSide)
                    {
                        startX = startX * -1f;
                    }

                    assignTargetID = spawnedActorID;
                }
                else if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.goblin)
                {
                    // Goblin spawns start 3 to 3.5 units outside the right border at any z between
                    // the z borders, mirrored for the left side.
                    startX = borders[2].position.x + UnityEngine.Random.Range(3f, 3.5f);
                    startZ = UnityEngine.Random.Range(borders[1].position.z, borders[0].position.z);

                    if (!rightSide)
                    {
                        startX = startX * -1f;
                    }

                    bool validSpawnTarget = false;
                    for (int l = 0; l < highestHeroOrMinion; l++)
                    {
                        if (actorList[l] != null && actorList[l].health > 0f && actorList[l].inUse)
                        {
                            if (actorList[l].isHero || actorList[l].isHeroMinion)
                            {
                                validSpawnTarget = true;
                                l = highestHeroOrMinion;
                            }
                        }
                    }

                    if (validSpawnTarget)
                    {
                        bool targetFound = false;
                        while (!targetFound)
                        {
                            int randomTarget = UnityEngine.Random.Range(0, highestHeroOrMinion);
                            if (actorList[randomTarget] != null && actorList[randomTarget].health > 0f && actorList[randomTarget].inUse)
                            {
                                assignTargetID = actorList[randomTarget].photonView.viewID;
                                targetFound = true;
                            }
                        }
                    }
                    else
                    {
                        assignTargetID = -1;
                    }
                }
                else if (DB.enemies.enemies[(int)whichEnemy].spawnType == SpawnType.goblinshaman)
                {
                    startX = borders[2].position.x + UnityEngine.Random.Range(3f, 3.5f);
                    startZ = UnityEngine.Random.Range(borders[1].position.z + 2f, borders[0].position.z);
                    // Shaman spawns also get a move point 6 to 11.5 units inward at the same z.
                    // For example, a start of 13.2 moves to somewhere between 1.7 and 7.2; the
                    // left side negates both.
                    moveX = startX - UnityEngine.Random.Range(6f, 11.5f);
                    moveZ = startZ;

                    if (!rightSide)
                    {
                        startX = startX * -1f;
                        moveX = moveX * -1f;
                    }

                    bool validSpawnTarget = false;
                    for (int l = 0; l < highestHeroOrMinion; l++)
                    {
                        if (actorList[l] != null && actorList[l].health > 0f && actorList[l].inUse)
                        {
                            if (actorList[l].isHero || actorList[l].isHeroMinion)
                            {
                                validSpawnTarget = true;
                                l = highestHeroOrMinion;
                            }
                        }
                    }

                    if (validSpawnTarget)
                    {
                        bool targetFound = false;
                        while (!targetFound)
                        {
                            int randomTarget = UnityEngine.Random.Range(0, highestHeroOrMinion);
                            if (actorList[randomTarget] != null && actorList[randomTarget].health > 0f && actorList[randomTarget].inUse)
                            {
                                assignTargetID = actorList[randomTarget].photonView.viewID;
                                targetFound = true;
                            }
                        }
                    }
                    else
                    {
                        assignTargetID = -1;
                    }
                }

                // Any position other than the (-1, -1, -1) sentinel overrides the start point; the
                // move point stays as derived.
                if (forcePosition != new Vector3(-1f, -1f, -1f))
                {
                    startX = forcePosition.x;
                    startZ = forcePosition.z;
                }

                // A boss spawn makes SpawnEnemies wait an extra 5.5 s after the board clears
                // before ending the pull.
                if (DB.enemies.enemies[(int)whichEnemy].boss)
                {
                    delayedVictory = 5.5f;
                }

                int assignType = (int)DB.enemies.enemies[(int)whichEnemy].spawnType;
                photonView.RPC("executeSpawn", PhotonTargets.All, spawnedActorID, startX, startZ, assignType, assignTargetID, moveX, moveZ);
                i = actorList.Length;
            }
        }
    }

    /// <summary>
    /// Lets other components request a spawn; it only acts on the master client.
    /// </summary>
    public void addSpawn(enemyID whichEnemy, bool rightSide, Vector3 forcePosition)
    {
        if (PhotonNetwork.isMasterClient)
        {
            spawnEnemy(whichEnemy, rightSide, forcePosition);
        }
    }

    /// <summary>
    /// Places an already-pooled actor at the given point, with the move point equal to the spawn
    /// point and no target.
    /// </summary>
    public void summonMinion(int actorID, float posX, float posZ, int spawnType)
    {
        photonView.RPC("executeSpawn", PhotonTargets.All, actorID, posX, posZ, spawnType, -1, posX, posZ);
    }

    /// <summary>
    /// Runs on each client: it finds the actor by view ID, records it as lastSpawnedEnemy and hands
    /// it the spawn command.
    /// </summary>
    [PunRPC]
    void executeSpawn(int whichActor, float posX, float posZ, int spawnType, int targetID, float movePosX, float movePosZ)
    {
        for (int i = 0; i < actorList.Length; i++)
        {
            if (actorList[i] != null && actorList[i].photonView.viewID == whichActor)
            {
                lastSpawnedEnemy = actorList[i];
                actorList[i].spawnCommand(posX, posZ, movePosX, movePosZ, spawnType, targetID);
            }
        }
    }

    /// <summary>
    /// Handles an ability press for slot whichSpecial of the selected hero. If the special is
    /// blocked, the press toggles it as the queued special, which activateQueuedSpecials fires
    /// later. Otherwise it fires now, spending a charge unless a no-cooldown roll or DB.noCooldowns
    /// saves it. Both paths play the press sound and pop the button.
    /// </summary>
    void activateSpecial(int whichSpecial)
    {
        if (selectedHero.coreSkillsAvailable > whichSpecial)
        {
            // Blocked when there are no charges, the hero is silenced or already in a special
            // action, a target is required but missing, or a melee special has no target or one
            // farther than 3.5 times the melee size. The aura check sits inside the melee clause's
            // parentheses, so it only blocks melee specials.
            if (selectedHero.actionList.actionList[selectedHero.specials[whichSpecial]].charges == 0
                || selectedHero.auras[Actor.silence].stacks > 0
                || selectedHero.myState == ActorState.specialAction
                || (selectedHero.actionList.actionList[selectedHero.specials[whichSpecial]].requiresTarget
                    && selectedHero.myTarget == null)
                || (selectedHero.actionList.actionList[selectedHero.specials[whichSpecial]].requiresMelee
                    && selectedHero.myTarget == null
                    || (selectedHero.actionList.actionList[selectedHero.specials[whichSpecial]].requiresMelee
                        && selectedHero.myTarget != null
                        && (Vector3.Distance(selectedHero.myTarget.myTransform.position, selectedHero.myTransform.position) > (3.5f * selectedHero.considerMeleeSize(selectedHero.myTarget))
                    || (selectedHero.actionList.actionList[selectedHero.specials[whichSpecial]].auraPreventsUsage != -1
                        && selectedHero.myTarget != null
                        && selectedHero.myTarget.auras[selectedHero.actionList.actionList[selectedHero.specials[whichSpecial]].auraPreventsUsage].stacks > 0)))))
            {
                globalSounds.Play(2);
                if (!DB.hideUI)
                {
                    abilityButtons[whichSpecial].localScale = new Vector3(1.55f, 1.55f, 1.55f);
                }
                abilityFlash[whichSpecial].color = new Color(1f, 1f, 1f, 1f);
                // Pressing a blocked special again clears the queue.
                if (selectedHero.queuedSpecial != whichSpecial)
                {
                    selectedHero.queuedSpecial = whichSpecial;
                }
                else
                {
                    selectedHero.queuedSpecial = -1;
                }
            }
            else
            {
                selectedHero.queuedSpecial = -1;
                globalSounds.Play(2);
                if (!DB.hideUI)
                {
                    abilityButtons[whichSpecial].localScale = new Vector3(1.55f, 1.55f, 1.55f);
                }
                abilityFlash[whichSpecial].color = new Color(1f, 1f, 1f, 1f);
                // noCooldownChance is a percentage, so 15 makes about one use in seven free.
                // DB.noCooldowns makes every use free.
                if (selectedHero.stats.noCooldownChance > 0f && UnityEngine.Random.Range(0f, 100f) < selectedHero.stats.noCooldownChance || DB.noCooldowns)
                {

                }
                else
                {
                    selectedHero.actionList.actionList[selectedHero.specials[whichSpecial]].charges -= 1;
                }
                // startAction runs on every client through the hero's own view, using the
                // special's index in its action list.
                selectedHero.photonView.RPC("startAction", PhotonTargets.All, selectedHero.specials[whichSpecial]);
            }
        }
        else
        {
            if (selectedHero.actionList.actionList[selectedHero.specials[whichSpecial]].charges <= 0 && selectedHero.coreSkillsAvailable > whichSpecial)
            {
                abilityButtons[whichSpecial].localScale = new Vector3(.6f, .6f, .6f);
            }
        }
    }

    void activateQueuedSpecials()
    {
        // Each frame, each controllable hero in slots 0 to 3 with a queued special and no
        // queuedTarget fires it once charges exist and the same conditions as activateSpecial
        // clear.
        for (int i = 0; i < 4; i++)
        {
            if (actorList[i] != null && actorList[i].isHero && actorList[i].controllable && actorList[i].queuedSpecial != -1 && actorList[i].queuedTarget == null)
            {
                if (actorList[i].actionList.actionList[actorList[i].specials[actorList[i].queuedSpecial]].charges > 0)
                {
                    if (actorList[i].auras[Actor.silence].stacks > 0
                        || actorList[i].myState == ActorState.specialAction
                        || (actorList[i].actionList.actionList[actorList[i].specials[actorList[i].queuedSpecial]].requiresTarget
                            && actorList[i].myTarget == null)
                        || (actorList[i].actionList.actionList[actorList[i].specials[actorList[i].queuedSpecial]].requiresMelee
                            && actorList[i].myTarget == null
                            || (actorList[i].actionList.actionList[actorList[i].specials[actorList[i].queuedSpecial]].requiresMelee
                                && actorList[i].myTarget != null
                                && (Vector3.Distance(actorList[i].myTarget.myTransform.position, actorList[i].myTransform.position) > (3.5f * actorList[i].considerMeleeSize(actorList[i].myTarget))
                            || (actorList[i].actionList.actionList[actorList[i].specials[actorList[i].queuedSpecial]].auraPreventsUsage != -1
                                && actorList[i].myTarget != null
                                && actorList[i].myTarget.auras[actorList[i].actionList.actionList[actorList[i].specials[actorList[i].queuedSpecial]].auraPreventsUsage].stacks > 0)))))
                    {
                        // Still blocked, so the special stays queued for the next frame.
                        continue;
                    }
                    else
                    {
                        // The button pops only for the selected hero, and only while the UI is
                        // shown.
                        if (actorList[i] == selectedHero && !DB.hideUI)
                        {
                            abilityButtons[actorList[i].queuedSpecial].localScale = new Vector3(1.55f, 1.55f, 1.55f);
                            abilityFlash[actorList[i].queuedSpecial].color = new Color(1f, 1f, 1f, 1f);
                        }
                        if (actorList[i].stats.noCooldownChance > 0f && UnityEngine.Random.Range(0f, 100f) < actorList[i].stats.noCooldownChance || DB.noCooldowns)
                        {

                        }
                        else
                        {
                            actorList[i].actionList.actionList[actorList[i].specials[actorList[i].queuedSpecial]].charges -= 1;
                        }
                        actorList[i].photonView.RPC("startAction", PhotonTargets.All, actorList[i].specials[actorList[i].queuedSpecial]);
                        // Clearing the queue after firing stops a repeat next frame.
                        actorList[i].queuedSpecial = -1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the pause overlay outside the tutorial. Opening marks the press as already down so
    /// the same press is not read as a menu button.
    /// </summary>
    void pauseMenu()
    {
        if (!DB.tutorialMode)
        {
            if (!pauseActive)
            {
                pauseMenuGroup.position = new Vector3(0f, 11.3f, -19.57f);
                fingerAlreadyDown = true;
                pauseActive = true;
            }
            else if (pauseActive)
            {
                pauseMenuGroup.position = new Vector3(0f, 100f, 0f);
                pauseActive = false;
            }
        }
    }

    /// <summary>
    /// Arena wave reward, started by advanceArenaWave. Step 1 resets the shared cards, draws a
    /// currency other than item, computes the amount and the wave's XP, pays the currency and shows
    /// it. Step 2, 2.2 s later, fades the card and stops.
    /// </summary>
    void WaveRewardSequence()
    {
        waveRewardSequenceTime += Time.deltaTime;

        if (waveRewardStep == 1 && waveRewardSequenceTime >= 0f)
        {
            waveRewardStep++;

            currencyGainGroup.position = new Vector3(0f, 100f, -2.54f);
            fadeCurrencyDisplay = false;
            currencyTextCentering.position = new Vector3(0f, currencyTextCentering.position.y, currencyTextCentering.position.z);
            currencyGainIcon[0].color = new Color(currencyGainIcon[0].color.r, currencyGainIcon[0].color.g, currencyGainIcon[0].color.b, 1f);
            currencyGainIcon[1].color = new Color(currencyGainIcon[1].color.r, currencyGainIcon[1].color.g, currencyGainIcon[1].color.b, 1f);
            currencyGainTitle[0].color = currencyGainIcon[0].color;
            currencyGainTitle[1].color = new Color(currencyGainTitle[1].color.r, currencyGainTitle[1].color.g, currencyGainTitle[1].color.b, 1f);
            currencyGainText[0].color = currencyGainIcon[0].color;
            currencyGainText[1].color = currencyGainTitle[1].color;
            itemText[0].color = new Color(itemText[0].color.r, itemText[0].color.g, itemText[0].color.b, 1f);
            itemText[1].color = new Color(itemText[1].color.r, itemText[1].color.g, itemText[1].color.b, 1f);
            itemTextTitle[0].color = itemText[0].color;
            itemTextTitle[1].color = itemText[1].color;
            itemIcon.color = new Color(itemIcon.color.r, itemIcon.color.g, itemIcon.color.b, itemText[0].color.a);
            itemBorder.color = new Color(itemBorder.color.r, itemBorder.color.g, itemBorder.color.b, itemText[0].color.a);
            itemBackground.color = new Color(itemBackground.color.r, itemBackground.color.g, itemBackground.color.b, itemText[1].color.a);

            // Random.Range with int bounds excludes the upper bound, so the draw is 0 to 3 and is
            // redrawn while it equals the item reward.
            int rewardChoice = UnityEngine.Random.Range(0, 4);
            while (rewardChoice == (int)questReward.item)
            {
                rewardChoice = UnityEngine.Random.Range(0, 4);
            }

            // Amount grows for each level from 1 to arenaMobLevel - 2 by adding the flat bonus,
            // then multiplying for levels up to 30 or adding another half flat bonus beyond. It is
            // then multiplied by a random 1 to randomBonus, scaled by 0.16 and rounded. The first
            // wave reward sees a mob level of at least 16, so 14 or more rounds.
            float amountReward = DB.zones.rewards[rewardChoice].rewardBase;
            for (int i = 1; i < arenaMobLevel - 1; i++)
            {
                amountReward += DB.zones.rewards[rewardChoice].flatBonusPerLevel;
                if (i <= 30) { amountReward *= DB.zones.rewards[rewardChoice].multiplierPerLevel; }
                else { amountReward += DB.zones.rewards[rewardChoice].flatBonusPerLevel * .5f; }
            }
            float randomModifier = UnityEngine.Random.Range(1f, DB.zones.rewards[rewardChoice].randomBonus);
            amountReward *= randomModifier;

            amountReward *= .16f;
            amountReward = Mathf.RoundToInt(amountReward);

            //reward XP
            float amountXP = DB.zones.rewards[(int)questReward.xp].rewardBase;
            // XP follows the same growth but stops changing after level 30. It is scaled by a
            // random factor, 0.16 and the capped bonusXP multiplier, then saved unrounded in
            // totalArenaXP for the final award instead of being paid now.
            for (int i = 1; i < arenaMobLevel - 1; i++)
            {
                if (i <= 30) { amountXP += DB.zones.rewards[(int)questReward.xp].flatBonusPerLevel; amountXP *= DB.zones.rewards[(int)questReward.xp].multiplierPerLevel; }
            }
            randomModifier = UnityEngine.Random.Range(1f, DB.zones.rewards[(int)questReward.xp].randomBonus);
            amountXP *= randomModifier;
            amountXP *= .16f;

            float bonusMultiplier = 1f;
            for (int i = 0; i < 4; i++)
            {
                if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusXP > 0f)
                {
                    bonusMultiplier += actorList[i].stats.bonusXP;
                }
            }
            if (bonusMultiplier > 3f)
            {
                bonusMultiplier = 3f;
            }
            amountXP *= bonusMultiplier;
            totalArenaXP += amountXP;

            // Gold and crystals use the capped bonusGold multiplier and skill points use bonusXP.
            // Each is added to the save and to the run's total shown at the arena ending.
            if (rewardChoice == (int)questReward.gold)
            {
                currencyGainGroup.position = new Vector3(0f, 3.26f, 1.87f);
                currencyGainIcon[0].sprite = currencyIcons[0];
                currencyGainIcon[1].sprite = currencyIcons[3];
                currencyGainTitle[0].text = "Wave Complete!";
                currencyGainTitle[1].text = currencyGainTitle[0].text;
                bonusMultiplier = 1f;
                for (int i = 0; i < 4; i++)
                {
                    if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusGold > 0f)
                    {
                        bonusMultiplier += actorList[i].stats.bonusGold;
                    }
                }
                float tempNum = amountReward;
                if (bonusMultiplier > 3f)
                {
                    bonusMultiplier = 3f;
                }
                tempNum *= bonusMultiplier;
                amountReward = Mathf.Round(tempNum);


                DB.gold += (int)amountReward;
                totalArenaGold += (int)amountReward;

                currencyGainText[0].text = amountReward.ToString();
                currencyGainText[1].text = currencyGainText[0].text;
                float offset = currencyGainTextBounds.bounds.max.x * .5f;
                currencyTextCentering.position = new Vector3(-offset, currencyTextCentering.position.y, currencyTextCentering.position.z);
                currencyGainGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            }
            else if (rewardChoice == (int)questReward.skillpoints)
            {
                currencyGainGroup.position = new Vector3(0f, 3.26f, 1.87f);
                currencyGainIcon[0].sprite = currencyIcons[1];
                currencyGainIcon[1].sprite = currencyIcons[4];
                currencyGainTitle[0].text = "Wave Complete!";
                currencyGainTitle[1].text = currencyGainTitle[0].text;
                bonusMultiplier = 1f;
                for (int i = 0; i < 4; i++)
                {
                    if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusXP > 0f)
                    {
                        bonusMultiplier += actorList[i].stats.bonusXP;
                    }
                }
                if (bonusMultiplier > 3f)
                {
                    bonusMultiplier = 3f;
                }
                float tempNum = amountReward;
                tempNum *= bonusMultiplier;
                amountReward = Mathf.Round(tempNum);

                DB.skillPoints += (int)amountReward;
                totalArenaSkills += (int)amountReward;

                currencyGainText[0].text = amountReward.ToString();
                currencyGainText[1].text = currencyGainText[0].text;
                float offset = currencyGainTextBounds.bounds.max.x * .5f;
                currencyTextCentering.position = new Vector3(-offset, currencyTextCentering.position.y, currencyTextCentering.position.z);
                currencyGainGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            }
            else if (rewardChoice == (int)questReward.crystals)
            {
                currencyGainGroup.position = new Vector3(0f, 3.26f, 1.87f);
                currencyGainIcon[0].sprite = currencyIcons[2];
                currencyGainIcon[1].sprite = currencyIcons[5];
                currencyGainTitle[0].text = "Wave Complete!";
                currencyGainTitle[1].text = currencyGainTitle[0].text;
                bonusMultiplier = 1f;
                for (int i = 0; i < 4; i++)
                {
                    if (actorList[i] != null && actorList[i].isHero && actorList[i].stats.bonusGold > 0f)
                    {
                        bonusMultiplier += actorList[i].stats.bonusGold;
                    }
                }
                if (bonusMultiplier > 3f)
                {
                    bonusMultiplier = 3f;
                }
                float tempNum = amountReward;
                tempNum *= bonusMultiplier;
                amountReward = Mathf.Round(tempNum);

                DB.crystals += (int)amountReward;
                totalArenaCrystals += (int)amountReward;

                currencyGainText[0].text = amountReward.ToString();
                currencyGainText[1].text = currencyGainText[0].text;
                float offset = currencyGainTextBounds.bounds.max.x * .5f;
                currencyTextCentering.position = new Vector3(-offset, currencyTextCentering.position.y, currencyTextCentering.position.z);
                currencyGainGroup.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            }
        }
        else if (waveRewardStep == 2 && waveRewardSequenceTime >= 2.2f)
        {
            // After 2.2 s the card starts fading and the sequence resets to idle for the next
            // wave.
            waveRewardStep = 0;
            waveRewardSequenceTime = 0f;
            fadeCurrencyDisplay = true;
        }
    }

}
