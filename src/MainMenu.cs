/*
 * Runs the main menu scene, covering screen layout, save and currency state, Photon room setup,
 * scripted tutorial dialogs and the fade and scene-load timers. Awake pins edge-anchored UI to the
 * screen sides; Start binds the DATABASE component, saves, seeds readouts, ensures a Photon room
 * exists (an offline one if not connected) and links generated quests to map pins. Each Update
 * clamps currencies and ticks the UI sliders. It then waits until every player in the room has
 * sent MenuReadyUp, and after a half-second countdown fades in, starts music and opens input.
 * After that it refreshes the network notice, animates the faders and counts down to a pending
 * scene load. The shared field menuMode gates input: 0 lets playerInput run, and the tutorial sets
 * -1 to block it.
 */
using UnityEngine;
using Photon;

public partial class MainMenu : Photon.MonoBehaviour 
{
	string menuState = "main";
	public TextMesh trinketDetailsField;
	
	/// <summary>
	/// Negative or zero means idle for levelLoadTimer and timedFade; Update only counts them down
	/// while above zero. shortCountdown is the delay between all players loading and the fade-in.
	/// readyBroadcastDelay is how long to wait before broadcasting MenuReadyUp.
	/// </summary>
	private float levelLoadTimer = -1, timedFade = -1, shortCountdown = 0.5f,readyBroadcastDelay = 1f;
	/// <summary>
	/// Set to 3 together with errorText when a lost multiplayer connection is announced after
	/// loading.
	/// </summary>
	public float showError;

	/// <summary>
	/// While fade is true, faderAnimation darkens the screen and lowers the music. It starts true,
	/// so the scene stays black until shortCountdown clears it.
	/// </summary>
	private bool fade = true,allPlayersReady=true, partySizeAppropriate=true;

	public UISlider legendaryPriceDisplay;
	public TextMesh[] legendaryPriceText;
	
	public SpriteRenderer errorBackground;
	public TextMesh errorText;
	public Renderer errorTextRenderer;
	
	public Effect fightLogoEffect;
	public TextMesh rewardPlaqueTextTop,levelPlaqueText,rewardPlaqueText;
	public Transform levelPlaqueEdge;
	public MeshRenderer levelPlaqueTextBounds;
	public Transform rewardPlaqueEdge;
	public MeshRenderer rewardPlaqueTextBounds;
	public Transform plaqueRoot;
	
	public Sprite[] questIcons;
	public QuestPin[] questPins;
	public Transform mapSlider,mapTopBounds,mapBottomBounds,mapGroup;
	public Renderer mapFader;
	public LayerMask questMask,cycleMask;
	
	public int highlightedHero;
	public Transform partySlider;
	int draggingStats = -1,draggingParty = -1;
	public LayerMask partySwipeMask;
	public Transform[] heroSelectSprites;
	
	public Transform upgradeParticleTran;
	public ParticleSystem upgradeParticle;

	public TextMesh crystalReadout;
	/// <summary>
	/// Seeded from DB.crystals in Start; capCurrencies sets it to 999999 when it clamps crystals.
	/// </summary>
	private float displayedCrystals;
	
	public MeshRenderer enchantTextWidth;
	public Transform enchantTitleScale;
	
	public TextMesh[] currencyReadouts;
	
	public SpriteRenderer[] portraitGreyout;
	public SpriteRenderer[] conArrows;
	
	public Transform priceCenterPoint;
	public MeshRenderer priceEdges;
	public TextMesh priceDisplayText;
	public UISlider priceDisplay;
	
	public SpriteRenderer[] merchantArrows;
	public LayerMask merchantMask;
	public SpriteRenderer merchantGlow;
	
	public TextMesh goldReadout,goldReadout2,skillReadout;
	private float displayedGold, displayedSkills;
	
	public Transform enchantLevel;
	public TextMesh enchantLevelText;

	public SpriteRenderer[] descriptionIcons;

	/// <summary>
	/// -1 means nothing is held. OnApplicationPause skips saving while grabbedGear or grabbedInv is
	/// anything else.
	/// </summary>
	public int grabbedGear = -1,grabbedInv = -1,grabbedShop = -1,selectedGearSlot = -1;
	public int selectedBagSlot = -1;
	int selectedHeroSlot = -1;
	public Transform statSelectGlow;
	public Renderer statSelectGlowRend;
	public Transform statPanelTop,statPanelBottom;
	public StatSlot[] statSlots;
	public StatDefinition[] statDefinitions;
	public Transform statSlider;
	public LayerMask statSelectMask,statWindowMask;

	public SpriteRenderer[] arrowRends;
	
	public Transform draggedIcon;
	public SpriteRenderer draggedIconRend;
	
	public Database DB;
	
	public TextMesh descriptionTitle,descriptionBody;
	public MeshRenderer descriptionTitleRend,descriptionBodyRend;
	public Transform itemSelectGlow;
	float internalTimer = 1f;
	/// <summary>
	/// Overwritten in Start with 100 or 10000 from DB.textSpeed, then handed to the tutorial
	/// dialog.
	/// </summary>
	float textSpeed = 80f;
	string descriptionBodyTarget = string.Empty;
	float descriptionMaxWidth = 6.995f;
	int descriptionBodyHead;
	int mostRecentDescription = -1,mostRecentDescriptionRank = -1;

	string trinketDetailsTarget = string.Empty;
	int trinketDetailsHead;
		
	public SpriteRenderer[] gearIcons;
	public SpriteRenderer[] gearBorders;
	public string[] gearSpriteNames;
	
	int destinationGear = -1,destinationInv = -1;
	
	int totalStatsShown = 3;
	
	public TextMesh heroName;
	public Transform[] heroSprites;
	
	public StatPack statsAlreadyUsed;
	
	public Transform chaserLights;
	public Renderer[] chaserLightsRend;
	
	public Transform[] heroSlotPositions;
	
	public SpriteRenderer[] inventoryIconsRed;
	public SpriteRenderer[] inventoryIcons;
	public SpriteRenderer[] inventoryBorders;
	public string[] inventorySpriteNames;
	
	public SpriteRenderer learnTalentFlash,unlearnTalentFlash;
	public SpriteRenderer learnActiveFlash;

	public TextMesh skillPriceText;
	public MeshRenderer skillPriceWidth;
	public Transform skillPriceRoot;

	public SpriteRenderer[] subMenuLights;
	public UISlider[] UISliders;
	
	public SpriteRenderer[] activeBlackout;
	
	public int selectedActive = -1,selectedPassive = -1;
	public TextMesh cooldownDisplay;
	
	public TextMesh heroClassDisplay;
	public SpriteRenderer[] activeSkillIcons;
	
	public SpriteRenderer[] talentIcons,talentBlackout;
	public SpriteRenderer upgradeButtonFlash;
	
	public Transform[] snapToLeft;
	public Transform[] snapToRight;
	
	public Sprite[] underGlowSprites;
	
	private TutorialDialog tutorialDialog;
	private Finger tutorialFinger;
	private float tutorialTimer;
	/// <summary>
	/// partyTutorialComplete is false only when Start begins at tutorial step 100, and becomes true
	/// on step 105. While squelchTutorialInput is set, the next press only clears it.
	/// </summary>
	private bool partyTutorialComplete = true,squelchTutorialInput,mapJustOpened;
	
	public AudioSource music;
	
	public TextMesh noticeText;
	public Transform notice;
	private float pingCheck;
	public TextMesh pingDisplay;
	
	private string levelToLoad;
	
	/// <summary>
	/// loadedPlayers counts MenuReadyUp RPCs received, one per client including this one.
	/// </summary>
	private int latestPing,loadedPlayers;
	
	private bool allPlayersLoaded;
	
	/// <summary>
	/// fingerAlreadyDown gives edge detection, so holding a press advances the tutorial once rather
	/// than every frame.
	/// </summary>
	private bool dragMode, fingerAlreadyDown;
	private itemID grabbedItemID;
	private int grabbedItemRank,grabbedItemReturnPrice;
	
	public Renderer fader;
	
	private TouchScreenKeyboard keyboard;
	
	/// <summary>
	/// Counts down after a tutorial sequence closes; menuMode returns to 0 when it reaches zero.
	/// </summary>
	private float timedInputUnlock;
	
	public SpriteRenderer[] mainButtonFlashers;
	
	private Vector3 partySliderSnapPosition;
	
	private bool squelchMapLockon;
	private QuestPin closestPin;
	
	public string testRoomName = "testroom";
	
	/// <summary>
	/// True only when Start finds a real online connection; it gates the region, room and ping
	/// notice.
	/// </summary>
	bool joinedRoom = false;
	
	float deadenInput;
	
	public PartyDisplay[] partyDisplays;
	public Sprite[] portraits;
	
	public AudioSource theSpeaker;
	public AudioClip[] audioClips;
	StatPack cachedStats;
	private bool partyChangesLocked;

	public SpriteRenderer[] merchantIcons;
	public SpriteRenderer[] merchantIconsRed;
	public SpriteRenderer[] merchantBorders;
	public string[] merchantSpriteNames;
	
	public TextMesh upgradeTitle;
	public TextMesh upgradePrice;
	public SpriteRenderer upgradeCrystal;
	public SpriteRenderer upgradeButton;
	public MeshRenderer upgradePriceWidth;
	public Transform upgradeCrystalTran;
	public Renderer notEnoughCrystals;
	
	public SpriteRenderer multiButton;
	
	public bool ready = false;
	
	public Sprite[] readySprites;
	public Sprite[] multiButtons;
		
	public LayerMask layerMask,itemMask;
	
	public Camera cameraLens;
	
	Ray ray;
	RaycastHit hit;
	
	int draggingMap;
	int TouchCount = 0,previousFrameTouchCount = 0;
	Vector2 TouchPosition = new Vector2(0,0),contactPosition = new Vector2(0,0);
	
	/// <summary>
	/// 0 lets playerInput run in Update. The tutorial sets -1 to block menu input while a dialog is
	/// up.
	/// </summary>
	int menuMode = 0;
	
	Vector3 statsStartPosition = new Vector3(0,0,0), partyStartPosition = new Vector3(0,0,0);
	
	bool multiButtonOff = false;
	
	Vector3 mapStartPosition = new Vector3(0,0,0);
	
	public bool topCurrencyAlwaysShown = false;
	
	/// <summary>
	/// Pixel distance equal to 2.5% of screen width, set in Awake; on a 1920-wide screen it is 48.
	/// </summary>
	float draggingThreshold;
	
	bool statWasSelected;
	
	void Awake() 
	{
		// Update turns the message queue off before loading the transfer scene, and this resumes
		// RPC dispatch on arrival.
		PhotonNetwork.isMessageQueueRunning = true;
		// Moves each snapToLeft transform to the left viewport edge at depth 10, but never further
		// left than x = -7.97.
		for(int i=0; i<snapToLeft.Length; i++)
		{
			snapToLeft[i].position = new Vector3(cameraLens.ViewportToWorldPoint(new Vector3(0,1,10)).x,snapToLeft[i].position.y,snapToLeft[i].position.z);
			if(snapToLeft[i].position.x < -7.97f)
			{
				snapToLeft[i].position = new Vector3(-7.97f,snapToLeft[i].position.y,snapToLeft[i].position.z);
			}
		}
		
		// Every snapToRight entry moves to the right viewport edge. Only entry 0 is then clamped
		// to 7.97, so the array needs at least one element.
		for(int i=0; i<snapToRight.Length; i++)
		{
			snapToRight[i].position = new Vector3(cameraLens.ViewportToWorldPoint(new Vector3(1,1,10)).x,snapToRight[i].position.y,snapToRight[i].position.z);
		}
		if(snapToRight[0].position.x > 7.97f)
		{
			snapToRight[0].position = new Vector3(7.97f,snapToRight[0].position.y,snapToRight[0].position.z);
		}
		
		float width = Screen.width;
		draggingThreshold = width*0.025f;
	}
	
    void Start()
	{
		// If no DATABASE object exists, DB keeps whatever was assigned in the Inspector, and the
		// next line reads it either way.
		GameObject databaseObject = GameObject.Find("DATABASE");
		if(databaseObject!=null)
		{
			DB = databaseObject.GetComponent<Database>();
		}
		// A stored textSpeed of 0 gives 100; any other value gives 10000.
		if(DB.textSpeed == 0)
		{
			textSpeed = 100;
		}
		else
		{
			textSpeed = 10000;
		}
		
		// Step 100 and steps 200/201 block input and spawn both the dialog and the pointing
		// finger; only step 100 marks the party tutorial incomplete. The last branch (arena
		// tutorial unseen at level 12+, or thanksForPlaying 1) spawns only the dialog.
		if(DB.tutorialProgress == 100)
		{
			menuMode = -1;
			GameObject theTutorial = Instantiate(Resources.Load("Tutorial/TutorialDialog2", typeof(GameObject))) as GameObject;
			tutorialDialog = theTutorial.GetComponent<TutorialDialog>();
			tutorialDialog.textSpeed = textSpeed;
			theTutorial = Instantiate(Resources.Load("Tutorial/Finger2", typeof(GameObject))) as GameObject;
			tutorialFinger = theTutorial.GetComponent<Finger>();
			
			partyTutorialComplete = false;
		}
		else if(DB.tutorialProgress == 200 || DB.tutorialProgress == 201)
		{
			menuMode = -1;
			GameObject theTutorial = Instantiate(Resources.Load("Tutorial/TutorialDialog2", typeof(GameObject))) as GameObject;
			tutorialDialog = theTutorial.GetComponent<TutorialDialog>();
			tutorialDialog.textSpeed = textSpeed;
			theTutorial = Instantiate(Resources.Load("Tutorial/Finger2", typeof(GameObject))) as GameObject;
			tutorialFinger = theTutorial.GetComponent<Finger>();
		}
		else if((DB.arenaTutorial == 0 && DB.level>=12) || DB.thanksForPlaying ==1)
		{
			GameObject theTutorial = Instantiate(Resources.Load("Tutorial/TutorialDialog2", typeof(GameObject))) as GameObject;
			tutorialDialog = theTutorial.GetComponent<TutorialDialog>();
			tutorialDialog.textSpeed = textSpeed;
		}
		
		DB.clockRunning = true;
		
		// Saves into slot "Slot" plus activeSave as soon as the menu starts.
		DB.writeSave("Slot"+DB.activeSave.ToString(),DB.generateSaveString(DB.playerName));
		
		goldReadout.text = DB.gold.ToString();
		goldReadout2.text = goldReadout.text;
		skillReadout.text = DB.skillPoints.ToString();
		crystalReadout.text = DB.crystals.ToString();
		
		currencyReadouts[0].text = DB.gold.ToString();
		currencyReadouts[1].text = DB.crystals.ToString();
		currencyReadouts[2].text = DB.skillPoints.ToString();
		
		// The displayed totals start equal to the stored ones.
		displayedGold = DB.gold;
		displayedCrystals = DB.crystals;
		displayedSkills = DB.skillPoints;
		
		// A 1920x1080 screen (ratio about 1.78) keeps the top currency bar shown; 1024x768 (about
		// 1.33) does not.
		if((float)Screen.width/Screen.height > 1.6f)
		{
			topCurrencyAlwaysShown = true;
		}
		
		// With no connection, an offline room named "offline" is created so the photonView.RPC
		// calls in Update still run locally.
		if(!PhotonNetwork.connected)
		{
			PhotonNetwork.offlineMode = true;
			PhotonNetwork.CreateRoom("offline");
		}
		else if(PhotonNetwork.connected && !PhotonNetwork.offlineMode)
		{
			joinedRoom = true;
			UISliders[26].show = true;
			multiButton.sprite = multiButtons[1];
			if(PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.room.IsOpen = true;
			}
		}
		
		// Slot 0 is always the local player's party, name, level, master flag and ready state.
		updatePortraits(0,(int)DB.activeParty[0],(int)DB.activeParty[1],(int)DB.activeParty[2],(int)DB.activeParty[3],DB.playerName,DB.level,PhotonNetwork.isMasterClient,ready);
		
		// Clears returnPrice to -1 on every merchant, inventory and hero equipment entry.
		for(int i=0; i<DB.merchant.Length; i++)
		{
			DB.merchant[i].returnPrice = -1;
		}
		for(int i=0; i<DB.inventory.Length; i++)
		{
			DB.inventory[i].returnPrice = -1;
		}
		for(int i=0; i<DB.heroes.heroes.Length; i++)
		{
			for(int j=0; j<DB.heroes.heroes[i].equipment.Length; j++)
			{
				DB.heroes.heroes[i].equipment[j].returnPrice = -1;
			}
		}
		
		// Pins are initialised before linkQuests activates those matching the newly generated
		// quests.
		for(int i=0; i<questPins.Length; i++)
		{
			questPins[i].init();
		}
		DB.generateQuests();
		linkQuests();
		DB.randomizeMerchant(); 
	}
	/// <summary>
	/// Every client broadcasts this once to all, so each client counts every player in the room.
	/// </summary>
	[PunRPC]	
	void MenuReadyUp()
	{
		loadedPlayers++;
	}

	/// <summary>
	/// Walks zones 0 to 5. Each generated quest's map gives the pin index to activate with the
	/// quest's level, zone, quest index and boss and arena flags. Arena quests use icon 6; the rest
	/// use the icon indexed by their reward value.
	/// </summary>
	void linkQuests()
	{
		int pinIndex;
		int level;
		for(int zoneCounter = 0; zoneCounter < 6; zoneCounter++)
		{
			for(int i=0; i<DB.zones.zones[zoneCounter].generatedQuests.Length; i++)
			{
				int mapIndex = DB.zones.zones[zoneCounter].generatedQuests[i].map;
				pinIndex = DB.zones.zones[zoneCounter].maps[mapIndex].questPin;
				level = DB.zones.zones[zoneCounter].generatedQuests[i].level;
				if(DB.zones.zones[zoneCounter].generatedQuests[i].arena)
				{
					questPins[pinIndex].activate(level,zoneCounter,i,questIcons[6],DB.zones.zones[zoneCounter].generatedQuests[i].boss,DB.zones.zones[zoneCounter].generatedQuests[i].arena);
				}
				else
				{
					questPins[pinIndex].activate(level,zoneCounter,i,questIcons[(int)DB.zones.zones[zoneCounter].generatedQuests[i].reward],DB.zones.zones[zoneCounter].generatedQuests[i].boss,DB.zones.zones[zoneCounter].generatedQuests[i].arena);
				}
			}
			
		}
	}
	/// <summary>
	/// With master 1 and music 0.8 the volume is 0.4. faderAnimation removes that same amount per
	/// second, so a full-volume track fades in one second.
	/// </summary>
	void startMusic()
	{
		music.volume = DB.masterVolume * DB.musicVolume * 0.5f;
		music.Play();
	}
	/// <summary>
	/// Saves only when the app is being paused, and only if no gear or inventory item is held
	/// mid-drag.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if(DB!=null)
		{
			if(pause)
			{
				if(grabbedGear == -1 && grabbedInv == -1)
				{
					DB.writeSave("Slot"+DB.activeSave.ToString(),DB.generateSaveString(DB.playerName));
				}
			}
		}
	}
	/// <summary>
	/// Runs each frame while a tutorial dialog exists and advances the step counters stored in DB:
	/// tutorialProgress, arenaTutorial and thanksForPlaying.
	/// </summary>
	void Tutorial()
	{
		if(timedInputUnlock > 0)
		{
			timedInputUnlock -= Time.deltaTime;
			if(timedInputUnlock <= 0)
			{
				menuMode = 0;
			}
		}
		// Steps 100, 200 and 201 wait 1.2 s from scene start, show their opening text and move to
		// a step that waits for a press.
		if(DB.tutorialProgress == 100)
		{
			tutorialTimer += Time.deltaTime;
			if(tutorialTimer >= 1.2f)
			{
				tutorialDialog.changeString(DB.tutorialStrings[16]);
				tutorialDialog.show = true;
				DB.tutorialProgress = 101;
			}
		}
		else if(DB.tutorialProgress == 200)
		{
			tutorialTimer += Time.deltaTime;
			if(tutorialTimer >= 1.2f)
			{
				tutorialDialog.changeString(DB.tutorialStrings[23]);
				tutorialDialog.show = true;
				DB.tutorialProgress = 202;
			}
		}
		else if(DB.tutorialProgress == 201)
		{
			tutorialTimer += Time.deltaTime;
			if(tutorialTimer >= 1.2f)
			{
				tutorialDialog.changeString(DB.tutorialStrings[24]);
				tutorialDialog.show = true;
				DB.tutorialProgress = 202;
			}
		}
		
		// Keeps input blocked throughout the thanks sequence, showing its first text after 1.2 s.
		if(DB.thanksForPlaying == 1)
		{
			menuMode = -1;
			tutorialTimer += Time.deltaTime;
			if(tutorialTimer >= 1.2f)
			{
				tutorialDialog.changeString(DB.tutorialStrings[34]);
				tutorialDialog.show = true;
				DB.thanksForPlaying = 2;
			}
		}
		
		int touchesDown = 0;
		// On the Windows player and macOS editor, the left mouse button counts as one touch; on
		// other platforms the real touch count is used.
		if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXEditor)
		{
			if(Input.GetMouseButton(0))
			{
				touchesDown = 1;
			}
		}
		else
		{
			touchesDown = Input.touchCount;
		}
		
		// Only the first frame of a press counts. The first matching branch wins, so the arena and
		// thanks sequences take precedence over tutorialProgress. Steps such as 103, 106, 108 and
		// 205 have no branch here, so presses do nothing at those steps.
		if(touchesDown > 0 && !fingerAlreadyDown)
		{
			fingerAlreadyDown = true;
			if(squelchTutorialInput)
			{
				squelchTutorialInput = false;
			}
			else if(DB.arenaTutorial == 1)
			{
				DB.arenaTutorial = 2;
			}
			else if(DB.arenaTutorial == 2)
			{
				tutorialDialog.changeString(DB.tutorialStrings[32]);
				DB.arenaTutorial = 3;
				PlaySound(8);
			}
			else if(DB.arenaTutorial == 3)
			{
				tutorialDialog.changeString(DB.tutorialStrings[33]);
				DB.arenaTutorial = 4;
				PlaySound(8);
			}
			else if(DB.arenaTutorial == 4)
			{
				DB.arenaTutorial = -1;
				PlaySound(8);
				tutorialDialog.show = false;
				timedInputUnlock = 0.5f;
			}
			else if(DB.thanksForPlaying == 2)
			{
				tutorialDialog.changeString(DB.tutorialStrings[35]);
				DB.thanksForPlaying = 3;
				PlaySound(8);
			}
			else if(DB.thanksForPlaying == 3)
			{
				tutorialDialog.changeString(DB.tutorialStrings[36]);
				DB.thanksForPlaying = 4;
				PlaySound(8);
			}
			else if(DB.thanksForPlaying == 4)
			{
				DB.thanksForPlaying = -1;
				PlaySound(8);
				tutorialDialog.show = false;
				timedInputUnlock = 0.5f;
			}
			else if(DB.tutorialProgress == 101)
			{
				tutorialDialog.changeString(DB.tutorialStrings[17]);
				DB.tutorialProgress = 102;
				// Points the finger at hero slot 2 while describing the party.
				tutorialFinger.activate(heroSlotPositions[2],heroSlotPositions[2],new Vector3(0,0,0),new Vector3(0,0,0));
				PlaySound(8);
			}
			else if(DB.tutorialProgress == 102)
			{
				DB.tutorialProgress = 103;
				PlaySound(8);
				tutorialDialog.show = false;
				menuMode = 0;
			}
			else if(DB.tutorialProgress == 104)
			{
				tutorialDialog.changeString(DB.tutorialStrings[19]);
				DB.tutorialProgress = 105;
				PlaySound(8);
			}
			else if(DB.tutorialProgress == 105)
			{
				DB.tutorialProgress = 106;
				PlaySound(8);
				tutorialDialog.show = false;
				menuMode = 0;
				partyTutorialComplete = true;
			}
			else if(DB.tutorialProgress == 107)
			{
				DB.tutorialProgress = 108;
				PlaySound(8);
				tutorialDialog.show = false;
				menuMode = 0;
			}
			else if(DB.tutorialProgress == 109)
			{
				tutorialDialog.changeString(DB.tutorialStrings[22]);
				DB.tutorialProgress = 110;
				PlaySound(8);
			}
			else if(DB.tutorialProgress == 110)
			{
				// Resets the timer so the step-111 check below reopens input 0.2 s later.
				DB.tutorialProgress = 111;
				tutorialTimer = 0;
				PlaySound(8);
				tutorialDialog.show = false;
			}
			else if(DB.tutorialProgress == 202)
			{
				tutorialDialog.changeString(DB.tutorialStrings[25]);
				DB.tutorialProgress = 203;
				// Points at slider 11, offset by (0.8, -0.5, -1).
				tutorialFinger.activate(UISliders[11].myTransform,UISliders[11].myTransform,new Vector3(0.8f,-0.5f,-1),new Vector3(0.8f,-0.5f,-1));
				PlaySound(8);
			}
			else if(DB.tutorialProgress == 203)
			{
				tutorialDialog.changeString(DB.tutorialStrings[26]);
				DB.tutorialProgress = 204;
				tutorialFinger.activate(UISliders[3].myTransform,UISliders[3].myTransform,new Vector3(0,0,0),new Vector3(0,0,0));
				PlaySound(8);
			}
			else if(DB.tutorialProgress == 204)
			{
				DB.tutorialProgress = 205;
				PlaySound(8);
				tutorialDialog.show = false;
				menuMode = 0;
			}
			else if(DB.tutorialProgress == 206)
			{
				tutorialDialog.changeString(DB.tutorialStrings[28]);
				DB.tutorialProgress = 207;
				tutorialFinger.activate(UISliders[8].myTransform,UISliders[8].myTransform,new Vector3(0,0,0),new Vector3(0,0,0));
				PlaySound(8);
			}
			else if(DB.tutorialProgress == 207)
			{
				tutorialDialog.changeString(DB.tutorialStrings[29]);
				DB.tutorialProgress = 208;
				// Hides the finger for the last two dialog pages.
				tutorialFinger.active = false;
				PlaySound(8);
			}
			else if(DB.tutorialProgress == 208)
			{
				tutorialDialog.changeString(DB.tutorialStrings[30]);
				DB.tutorialProgress = 209;
				PlaySound(8);
			}
			else if(DB.tutorialProgress == 209)
			{
				// -1 marks the tutorial finished.
				DB.tutorialProgress = -1;
				PlaySound(8);
				tutorialDialog.show = false;
				menuMode = 0;
			}
		}
		else if(touchesDown == 0)
		{
			fingerAlreadyDown = false;
		}
		
		if(DB.tutorialProgress == 111)
		{
			tutorialTimer += Time.deltaTime;
			if(tutorialTimer >= 0.2f)
			{
				menuMode = 0;
			}
		}
	}

	/// <summary>
	/// Values above 1,000,000 are clamped to 1,000,000 while the display shows 999999. XP is reset
	/// to 0 when negative or more than 1000 past the last xpTable entry.
	/// </summary>
	private void capCurrencies ()
	{
		if(DB != null)
		{
			if(DB.gold > 1000000)
			{
				DB.gold = 1000000;
				displayedGold = 999999;
			}
			if(DB.crystals > 1000000)
			{
				DB.crystals = 1000000;
				displayedCrystals = 999999;
			}
			if(DB.skillPoints > 1000000)
			{
				DB.skillPoints = 1000000;
				displayedSkills = 999999;
			}
			if(DB.gold < -100)
			{
				DB.gold = 1000000;
				displayedGold = 999999;
			}
			if(DB.crystals < -100)
			{
				DB.crystals = 1000000;
				displayedCrystals = 999999;
			}
			if(DB.skillPoints < -100)
			{
				DB.skillPoints = 1000000;
				displayedSkills = 999999;
			}
			if(DB.xp < 0 || DB.xp > DB.xpTable[DB.xpTable.Length-1] + 1000)
			{
				DB.xp = 0;
			}
		}
	}
	void Update()
	{
		capCurrencies ();
		if(Input.GetKeyDown("l"))
		{
			// Pressing L starts quest slot 0 of zone 6 for everyone. The pull is the first index
			// holding -1, or 0 if none do.
			int zoneToGoTo = 6, slotToGoTo = 0;
			int pullToSelect = 0; //search for the first non-used pull slot
			for (int i = 0; i < DB.zones.zones[zoneToGoTo].generatedQuests[slotToGoTo].pulls.Length; i++)
			{
				if(DB.zones.zones[zoneToGoTo].generatedQuests[slotToGoTo].pulls [i] == -1)
				{
					pullToSelect = i;
					break;
				}
			}
			photonView.RPC("StartQuest",PhotonTargets.All,new object[]{zoneToGoTo,slotToGoTo,
				DB.zones.zones[zoneToGoTo].generatedQuests[slotToGoTo].level, false,pullToSelect, false});
		}
		
		// Each slider, plus both price displays, is ticked every frame whatever the input state.
		for(int i=0; i<UISliders.Length; i++)
		{
			UISliders[i].RemoteUpdate();
		}
		priceDisplay.RemoteUpdate();
		legendaryPriceDisplay.RemoteUpdate();
		
		if(allPlayersLoaded)
		{
			// After the 0.5 s countdown, input runs only while menuMode is 0.
			if(shortCountdown <= 0)
			{
				if(menuMode == 0)
				{
					playerInput();
				}
			}
			else
			{
				shortCountdown -= Time.deltaTime;
				// On the frame the countdown ends, the screen fades in, music starts, this party
				// is sent to the other clients, the local portrait refreshes and any pending
				// disconnect notice shows.
				if(shortCountdown <= 0)
				{
					fade = false;
					startMusic();
					
					photonView.RPC("sendPartyFrame",PhotonTargets.Others,new object[]{(int)DB.activeParty[0],(int)DB.activeParty[1],(int)DB.activeParty[2],(int)DB.activeParty[3],DB.playerName,DB.level,PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient});
					updatePortraits(0,(int)DB.activeParty[0],(int)DB.activeParty[1],(int)DB.activeParty[2],(int)DB.activeParty[3],DB.playerName,DB.level,PhotonNetwork.isMasterClient,ready);
					
					if(DB.announceDisconnect)
					{
						DB.announceDisconnect = false;
						PlaySound(6);
						showError = 3;
						errorText.text = "多人模式,连接丢失,回到主菜单...";
					}
				}
			}
		}
		else
		{
			waitForLoadedSignal();
		}
		
		if(!PhotonNetwork.offlineMode && joinedRoom)
		{
			string regionName = string.Empty;
			// The last region whose code matches the current cloud region supplies the display
			// name; with no match the name stays empty.
			for(int i=0; i<DB.regions.Length; i++)
			{
				if(DB.regions[i].theRegion == PhotonNetwork.CloudRegion)
				{
					regionName = DB.regions[i].theName;
				}
			}
			noticeText.text = "已连接: " + regionName + "\n房间: " + DB.roomName + "\nPing: " + latestPing.ToString() + "ms";
		}
		// The ping is sampled once per second instead of every frame.
		pingCheck -= Time.deltaTime;
		if(pingCheck <= 0)
		{
			latestPing = PhotonNetwork.GetPing();
			pingCheck = 1;
		}
		
		faderAnimation();
		UIAnimation();
		textPrint();
		
		if(levelLoadTimer > 0)
		{
			levelLoadTimer -= Time.deltaTime;
			// Saves, records the level for the transfer scene and stops Photon message dispatch
			// before the scene switches.
			if(levelLoadTimer <= 0)
			{
				DB.writeSave("Slot"+DB.activeSave.ToString(),DB.generateSaveString(DB.playerName));
				
				DB.transferLevel = levelToLoad;
				PhotonNetwork.isMessageQueueRunning = false;
				UnityEngine.SceneManagement.SceneManager.LoadScene("transfer");
			}
		}
		
		// When it expires, fade turns back on and the screen darkens.
		if(timedFade > 0)
		{
			timedFade -= Time.deltaTime;
			if(timedFade <= 0)
			{
				fade = true;
			}
		}
		
		if(readyBroadcastDelay > 0)
		{
			readyBroadcastDelay -= Time.deltaTime;
			// Sends after one second online, or on the first frame in offline mode.
			if(readyBroadcastDelay <= 0 || PhotonNetwork.offlineMode)
			{
				readyBroadcastDelay = 0;
				photonView.RPC("MenuReadyUp",PhotonTargets.All);
			}
		}

		if(tutorialDialog!=null)
		{
			Tutorial();
		}
	}
	void waitForLoadedSignal()
	{
		// Every client broadcasts MenuReadyUp once, so the count reaches the room size once
		// everyone has loaded this scene. Nothing resets allPlayersLoaded, so later joiners
		// don't re-gate it.
		if(loadedPlayers >= PhotonNetwork.playerList.Length)
		{
			// In offline mode the player list has one entry, so the local MenuReadyUp alone sets
			// this.
			allPlayersLoaded = true;
		}
	}
	/// <summary>
	/// With fade on, alpha rises by deltaTime, so clear to black takes about one second, while
	/// music volume drops. With fade off, alpha falls and the renderer is disabled at zero. The map
	/// fader always fades out and is disabled once clear.
	/// </summary>
	void faderAnimation()
	{
		if(fade)
		{
			if(!fader.enabled)
			{
				fader.enabled = true;
			}
			if(fader.material.color.a < 1.0f)
			{
				float alpha = fader.material.color.a;
				alpha += Time.deltaTime;
				fader.material.color = new Color(0,0,0,alpha);
			}
			
			music.volume -= DB.masterVolume*DB.musicVolume*0.5f*Time.deltaTime;
		}
		else
		{
			if(fader.material.color.a > 0.0f)
			{
				float alpha = fader.material.color.a;
				alpha -= Time.deltaTime;
				fader.material.color = new Color(0,0,0,alpha);
				if(fader.material.color.a <= 0.0f)
				{
					fader.enabled = false;
				}
			}
		}
		
		if(mapFader.material.color.a > 0.0f)
		{
			mapFader.material.color = new Color(0,0,0,mapFader.material.color.a-Time.deltaTime);
			if(mapFader.material.color.a <= 0)
			{
				mapFader.enabled = false;
			}
		}
	}
}
