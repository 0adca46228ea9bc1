/*
 * Runs the main menu's room connection and redraws its party, gear, inventory and merchant
 * displays from the shared DB state. Photon callbacks move the menu between online and offline
 * play: on desktop a client joins or creates a hidden four-player room, a failed join disconnects
 * and shows an error, and a disconnect falls back to an offline room. Remote clients lock party
 * changes and start quests through RPCs. Selecting a hero outside party select sets
 * selectedHeroSlot first and then refreshes the gear, inventory, merchant, stat and skill
 * displays, all of which read that slot. conItems briefly changes DB items to preview stats, then
 * puts them back.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class MainMenu : Photon.MonoBehaviour {

	/// <summary>
	/// Photon calls this once the master server connection is up. In offline mode it does nothing,
	/// since the offline room is created in OnDisconnectedFromPhoton instead.
	/// </summary>
	public virtual void OnConnectedToMaster() {

		if (!PhotonNetwork.offlineMode) {

			// On Android and iOS this branch only opens the on-screen keyboard and sets a notice.
			// No room is joined here on those platforms.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {

				keyboard = TouchScreenKeyboard.Open ("", TouchScreenKeyboardType.Default, false, false, false, false, "输入房间名");
				noticeText.text = "选择房间名";

			} else {
			
				noticeText.text = "加入中...";
				// IsVisible false keeps the room out of lobby listings, so players can only reach
				// it by its exact name. MaxPlayers 4 caps the room at four clients.
				RoomOptions roomOptions = new RoomOptions() { IsVisible = false, MaxPlayers = 4 };
				// DB.roomName is set before the join request, so it already holds the name when
				// OnJoinedRoom or OnPhotonJoinRoomFailed runs.
				DB.roomName = testRoomName;
				PhotonNetwork.JoinOrCreateRoom(testRoomName, roomOptions, PhotonNetwork.lobby);

			}

		}
	}// end OnConnectedToMaster()

	/// <summary>
	/// Falls back to play without a connection. The offline room keeps PhotonNetwork room calls
	/// usable, and the local party is redrawn in display slot 0, with the master-client state taken
	/// from PhotonNetwork.
	/// </summary>
	public void OnDisconnectedFromPhoton() {
	
		PhotonNetwork.offlineMode = true;
		// If OnJoinedRoom runs for this offline room, its offlineMode check makes it do nothing,
		// so multiplayer flags are not set by this join.
		PhotonNetwork.CreateRoom ("offline");
		multiButtonOff = false;
		joinedRoom = false;
		updatePortraits (0, (int)DB.activeParty [0], (int)DB.activeParty [1], (int)DB.activeParty [2], (int)DB.activeParty [3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
	
	}// end OnDisconnectedFromPhoton()

	/// <summary>
	/// Photon calls this after a join succeeds. Only online joins announce the party and switch the
	/// multiplayer button to its joined sprite.
	/// </summary>
	public void OnJoinedRoom() {
		
		if (!PhotonNetwork.offlineMode) {
			
			joinedRoom = true;
			DB.multiplayer = true;
			// The RPC goes to Others only, so this client's own display is drawn by the
			// updatePortraits call below. The RPC also carries the player ID, which
			// updatePortraits does not take, and it passes ready before the master flag, the
			// reverse of updatePortraits' order.
			photonView.RPC ("sendPartyFrame", PhotonTargets.Others, (int)DB.activeParty [0], (int)DB.activeParty [1], (int)DB.activeParty [2], (int)DB.activeParty [3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
			updatePortraits (0, (int)DB.activeParty [0], (int)DB.activeParty [1], (int)DB.activeParty [2], (int)DB.activeParty [3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
			multiButton.sprite = multiButtons [1];
			multiButtonOff = false;
			
		}

	}// end OnJoinedRoom()

	/// <summary>
	/// Undoes the multiplayer state and disconnects. The button sprite, flags and error text are
	/// reset so the player can try again.
	/// </summary>
	public void OnPhotonJoinRoomFailed() {
		
		DB.multiplayer = false;
		// After this call, OnDisconnectedFromPhoton may also run and switch the menu to offline
		// mode.
		PhotonNetwork.Disconnect ();
		multiButton.sprite = multiButtons [0];
		multiButtonOff = false;
		joinedRoom = false;
		noticeText.text = "加入失败";
		UISliders[26].show = false;
		PlaySound (6);
		// showError and errorText are set together; the message names a full room or a fight
		// already in progress as the causes.
		showError = 3;
		errorText.text = "- 加入失败 -\n房间已满或当前在战斗中."; 
	
	}// end OnPhotonJoinRoomFailed()

	/// <summary>
	/// A remote client sets this over the network. partyChangesLocked simply mirrors the last state
	/// that was received.
	/// </summary>
	[PunRPC]
	private void lockPartyChanges(bool whichState) {
	
		partyChangesLocked = whichState;
	
	}

	/// <summary>
	/// An RPC that copies the quest parameters into DB before any scene change, so the next scene
	/// can read them. The menu itself does not load the scene here. It sets menuMode -1, a fade
	/// timer of 1.5 and a load timer of 2.6 for scene "main".
	/// </summary>
	[PunRPC]
	private void StartQuest(int whichZone, int whichQuest, int monsterLevel, bool isBoss, int pullCount, bool isArena) {
		
		DB.activeZone = whichZone; 
		DB.activeQuest = whichQuest;
		DB.pullCount = pullCount;
		DB.monsterLevel = monsterLevel;
		DB.bossQuest = isBoss;
		DB.arenaMode = isArena;
		fightLogoEffect.Play(new Vector3(0,0,0), null, 1);
		PlaySound(7);
		music.Stop();
		timedFade = 1.5f;
		menuMode = -1;
		levelToLoad = "main";
		levelLoadTimer = 2.6f;
		
	}//end StartQuest

	/// <summary>
	/// Previews stats for a pending drag between inventory and the selected hero's gear. It swaps
	/// the two items in DB, compiles stats, shows them, then restores both slots from saved copies.
	/// compileStats reads DB directly, so the swap has to come before the call and the restore
	/// after it. Without the restore, the preview would become the real equipment. It does nothing
	/// without a selected hero or a matching grabbed/destination pair.
	/// </summary>
	private void conItems() {
		
		if (selectedHeroSlot > -1) {
			
			int heroNo = (int)DB.activeParty [selectedHeroSlot];
			
			if (destinationGear != -1 && grabbedInv != -1) {
				
				// Both sides are saved before any write, because each write below overwrites one
				// of the values the restore needs.
				itemID savedInvID = DB.inventory [grabbedInv].id;
				int savedInvRank = DB.inventory [grabbedInv].rank;
				
				itemID savedGearID = DB.heroes.heroes [heroNo].equipment [destinationGear].id;
				int savedGearRank = DB.heroes.heroes [heroNo].equipment [destinationGear].rank;
				
				DB.inventory [grabbedInv].id = DB.heroes.heroes [heroNo].equipment [destinationGear].id;
				DB.inventory [grabbedInv].rank = DB.heroes.heroes [heroNo].equipment [destinationGear].rank;
				
				// grabbedItemID and grabbedItemRank are used here rather than savedInvID and
				// savedInvRank, so the preview shows whatever item is being dragged.
				DB.heroes.heroes [heroNo].equipment [destinationGear].id = grabbedItemID;
				DB.heroes.heroes [heroNo].equipment [destinationGear].rank = grabbedItemRank;
				
				updateStats (DB.compileStats (DB.activeParty [selectedHeroSlot]), true);
				
				DB.heroes.heroes [heroNo].equipment [destinationGear].id = savedGearID;
				DB.heroes.heroes [heroNo].equipment [destinationGear].rank = savedGearRank;
				
				DB.inventory [grabbedInv].id = savedInvID;
				DB.inventory [grabbedInv].rank = savedInvRank;
				
			} else if (grabbedGear != -1 && destinationInv != -1) {
				
				itemID savedGearID = DB.heroes.heroes [heroNo].equipment [grabbedGear].id;
				int savedGearRank = DB.heroes.heroes [heroNo].equipment [grabbedGear].rank;
				
				itemID savedInvID = DB.inventory [destinationInv].id;
				int savedInvRank = DB.inventory [destinationInv].rank;
				
				
				DB.heroes.heroes [heroNo].equipment [grabbedGear].id = DB.inventory [destinationInv].id;
				DB.heroes.heroes [heroNo].equipment [grabbedGear].rank = DB.inventory [destinationInv].rank;
				
				DB.inventory [destinationInv].id = grabbedItemID;
				DB.inventory [destinationInv].rank = grabbedItemRank;
				
				updateStats (DB.compileStats (DB.activeParty [selectedHeroSlot]), true);
				
				DB.heroes.heroes [heroNo].equipment [grabbedGear].id = savedGearID;
				DB.heroes.heroes [heroNo].equipment [grabbedGear].rank = savedGearRank;
				
				DB.inventory [destinationInv].id = savedInvID;
				DB.inventory [destinationInv].rank = savedInvRank;
				
			}
			
		}
		
	}

	/// <summary>
	/// Fills one party display. Each of the four portrait IDs indexes the portraits sprite array,
	/// and heroID.empty hides that image instead. For example, level 12 shows "Lv. 12".
	/// </summary>
	private void updatePortraits(int whichSlot, int portrait1, int portrait2, int portrait3, int portrait4, string playerName, int level, bool areWeMaster, bool readyState) {
		
		if (portrait1 != (int)heroID.empty) {
			partyDisplays [whichSlot].portraits [0].enabled = true;
			partyDisplays [whichSlot].portraits [0].sprite = portraits [portrait1];
		} else {
			partyDisplays [whichSlot].portraits [0].enabled = false;
		}		
		if (portrait2 != (int)heroID.empty) {
			partyDisplays [whichSlot].portraits [1].enabled = true;
			partyDisplays [whichSlot].portraits [1].sprite = portraits [portrait2];
		} else {
			partyDisplays [whichSlot].portraits [1].enabled = false;
		}		
		if (portrait3 != (int)heroID.empty) {
			partyDisplays [whichSlot].portraits [2].enabled = true;
			partyDisplays [whichSlot].portraits [2].sprite = portraits [portrait3];
		} else {
			partyDisplays [whichSlot].portraits [2].enabled = false;
		}		
		if (portrait4 != (int)heroID.empty) {
			partyDisplays [whichSlot].portraits [3].enabled = true;
			partyDisplays [whichSlot].portraits [3].sprite = portraits [portrait4];
		} else {
			partyDisplays [whichSlot].portraits [3].enabled = false;
		}
		
		partyDisplays [whichSlot].playerName.text = playerName;
		partyDisplays [whichSlot].playerLevel.text = "Lv. " + level.ToString();
		
		// Master status wins over readyState: the master always gets readySprites[0], whatever its
		// ready flag. Other players get [1] when ready and [2] when not.
		if (areWeMaster) {
			partyDisplays [whichSlot].readyMark.sprite = readySprites [0];
		} else if (readyState){ 
			partyDisplays [whichSlot].readyMark.sprite = readySprites [1];		
		} else {
			partyDisplays [whichSlot].readyMark.sprite = readySprites [2];		
		}

	}//end updatePortraits

	/// <summary>
	/// Plays one clip at the master volume times the SFX volume, scaled by 0.85. For example, 1.0
	/// and 0.5 give 0.425.
	/// </summary>
	private void PlaySound(int whichClip) {
		theSpeaker.PlayOneShot (audioClips[whichClip], DB.masterVolume * DB.SFXVolume * 0.85f);
	}

	/// <summary>
	/// Passing -1 clears the selection and the stat panel. Any other slot is ignored if it is
	/// already selected. Outside party select, a slot with no hero is also ignored.
	/// </summary>
	private void selectHero(int whichSlot) {
		
		if (whichSlot == -1) {
			selectedHeroSlot = -1;
			chaserLightsRend [0].enabled = false;
			updateStats (null, false);
		} else {
			
			if (menuState == "partySelect") {
				
				// In party select only the chaser lights, the descriptions and the party slider
				// react, and the item description is cleared.
				if (selectedHeroSlot != whichSlot) {
					
					PlaySound(0);

					selectedHeroSlot = whichSlot;
					chaserLightsRend [0].enabled = true;
					chaserLights.localScale = new Vector3 (0.31f, 0.31f, 0.31f);
					chaserLights.position = heroSlotPositions [whichSlot].position + new Vector3 (0, 0, -0.2f);
					updateDescription ((int)itemID.empty, 0, -1);
					
					if (DB.activeParty [whichSlot] != heroID.empty) {
						
						int heroNo = (int)DB.activeParty [whichSlot];
						updateHeroDescription (heroNo);
						// The slider snaps to x = -2.3 times the hero number. For example, hero 3
						// gives -6.9, while y and z are kept.
						partySliderSnapPosition = new Vector3 (-2.3f * heroNo, partySlider.localPosition.y, partySlider.localPosition.z);
						highlightedHero = heroNo;
						
					} else {
						// An empty slot shows the hero that is currently highlighted, and
						// highlightedHero stays as it is.
						updateHeroDescription (highlightedHero);
					}
					
				}
				
			} else {
				
				if (selectedHeroSlot != whichSlot && DB.activeParty [whichSlot] != heroID.empty) {
					int heroNo = (int)DB.activeParty [whichSlot];
					heroName.text = DB.heroes.heroes [heroNo].heroName;
					
					// Every hero sprite is moved to y 20 first, so that only the chosen hero is
					// placed at its display height below.
					for (int i = 0; i < heroSprites.Length; i++) {
						heroSprites [i].localPosition = new Vector3 (heroSprites [i].localPosition.x, 20, heroSprites [i].localPosition.z);
					}
					
					// The height scales with the sprite's x scale. For example, a scale of 2 gives
					// y 1.8.
					heroSprites [heroNo].localPosition = new Vector3 (heroSprites [heroNo].localPosition.x, 0.9f * heroSprites [heroNo].localScale.x, heroSprites [heroNo].localPosition.z);
					
					updateSpriteWeapon(heroNo);
					
					PlaySound(0);
					
					// selectedHeroSlot must be set before updateGear and the other update calls
					// below, because they read it to choose the hero.
					selectedHeroSlot = whichSlot;
					chaserLightsRend [0].enabled = true;
					chaserLights.localScale = new Vector3 (0.31f, 0.31f, 0.31f);
					chaserLights.position = heroSlotPositions [whichSlot].position + new Vector3 (0, 0, -0.2f);
					
					updateGear ();
					
					// Keeps the same gear slot selected across heroes and shows the new hero's
					// item in that slot.
					if (selectedGearSlot > -1) {
						
						updateDescription ((int)DB.heroes.heroes [heroNo].equipment [selectedGearSlot].id, DB.heroes.heroes [heroNo].equipment [selectedGearSlot].rank, -1);
						
					}
					
					// Runs after the gear description, so in these states the cleared description,
					// the hidden glow and the reset skill selection win.
					if (statWasSelected || menuState == "talents" || menuState == "enchant") { 
						
						itemSelectGlow.position = new Vector3 (-100, 0, 0);
						updateDescription ((int)itemID.empty, 0, -1);
						selectedActive = -1;
						selectedPassive = -1;
						
					} 
					
					updateInventory ();
					updateMerchant ();
					updateStats (DB.compileStats (DB.activeParty [selectedHeroSlot]), false);
					updateActiveSkills ();
					updatePassiveSkills ();
					
				}
				
			}
			
		}
	}// end selectHero()

	/// <summary>
	/// Gives the hero's display sprites the weapon in equipment slot 0. Each instantiated prefab
	/// exists only long enough for its sprite to be read and is destroyed afterwards. weaponSprites
	/// and handleSprites hold indices into the group's sprites array, not sprites.
	/// </summary>
	private void updateSpriteWeapon(int whichHero) {
		
		SpriteGroup heroSpriteGroup = heroSprites [whichHero].GetComponent<SpriteGroup> ();
		
		if (heroSpriteGroup.weaponSprites.Length != 0) {
			
			int weapID = (int)DB.heroes.heroes [whichHero].equipment [0].id;
			// The prefab path is built from the item's prefab name under Resources "Weapons/"; the
			// handle uses the same name under "Handles/".
			GameObject tempWeapon = (GameObject)Instantiate (Resources.Load ("Weapons/" + DB.items.items [weapID].prefab));
			SpriteRenderer weaponSprite = tempWeapon.GetComponent<SpriteRenderer> ();
			
			for (int i = 0; i < heroSpriteGroup.weaponSprites.Length; i++) {
				heroSpriteGroup.sprites [heroSpriteGroup.weaponSprites [i]].sprite = weaponSprite.sprite;
			}
			Destroy (tempWeapon);
		}
		
		if (heroSpriteGroup.handleSprites.Length != 0) {
			
			int weapID = (int)DB.heroes.heroes [whichHero].equipment [0].id;
			
			if (DB.items.items [weapID].hasHandle) {
				
				GameObject tempWeapon = (GameObject)Instantiate (Resources.Load ("Handles/" + DB.items.items [weapID].prefab));
				SpriteRenderer weaponSprite = tempWeapon.GetComponent<SpriteRenderer> ();
				
				for (int i = 0; i < heroSpriteGroup.handleSprites.Length; i++) {
					heroSpriteGroup.sprites [heroSpriteGroup.handleSprites [i]].sprite = weaponSprite.sprite;
				}
				Destroy (tempWeapon);
			} else {
				// A weapon without a handle clears the handle sprites, so the previous weapon's
				// handle does not stay on screen.
				for (int i = 0; i < heroSpriteGroup.handleSprites.Length; i++) {
					heroSpriteGroup.sprites [heroSpriteGroup.handleSprites [i]].sprite = null;
				}
			}
			
		}
		
	}
	
	/// <summary>
	/// Redraws every inventory icon from DB.inventory. An empty slot hides its icon, red overlay
	/// and border. Otherwise it sets the icon, a red overlay when the selected hero can't use the
	/// item, and a border colored by rank.
	/// </summary>
	private void updateInventory() {
		
		for (int i = 0; i < inventoryIcons.Length; i++) {
			
			if (DB.inventory [i].id == itemID.empty) {
				inventoryIcons [i].enabled = false;
				inventoryIconsRed [i].enabled = false;
				inventoryBorders [i].enabled = false;
			} else {
				
				inventoryIcons [i].enabled = true;
				
				string spriteName = DB.items.items [(int)DB.inventory [i].id].icon;
				// An empty icon name falls back to "sword1".
				if (spriteName == "") {
					spriteName = "sword1";
				}				
				
				// inventorySpriteNames caches the name shown in each slot, so Resources.Load runs
				// only when the icon actually changes.
				if (inventorySpriteNames [i] != spriteName) {
					inventoryIcons [i].sprite = Resources.Load<Sprite> ("ItemIcons/" + spriteName);
					inventorySpriteNames [i] = spriteName;
				}
				
				bool itemTypeMatches = false;
				
				// With no hero selected, every item counts as usable and no red overlay is shown.
				if (selectedHeroSlot > -1) {
					
					int heroType = (int)DB.activeParty [selectedHeroSlot];
					
					// When no gear is being dragged, an item matches if any of the hero's four
					// gear slots allows its type. While gear slot grabbedGear is dragged, only
					// that slot's permissions count.
					if (grabbedGear == -1) {
						
						for (int j = 0; j < 4; j++) {
							
							for (int k = 0; k < DB.heroes.heroes [heroType].itemPermissions [j].itemTypes.Length; k++) {
								
								if (DB.heroes.heroes [heroType].itemPermissions [j].itemTypes [k] == DB.items.items [(int)DB.inventory [i].id].itemType) {
									itemTypeMatches = true;
								}
								
							}
							
						}
						
					} else {
						
						for (int k = 0; k < DB.heroes.heroes [heroType].itemPermissions [grabbedGear].itemTypes.Length; k++) {
							
							if (DB.heroes.heroes [heroType].itemPermissions [grabbedGear].itemTypes [k] == DB.items.items [(int)DB.inventory [i].id].itemType) {
								itemTypeMatches = true;
							}
							
						}
						
					}
					
				} else {
					itemTypeMatches = true;
				}			
				
				// Rank sets the border tier. Non-trinkets use ranks 1, 2, 3, 4 and 5 or more for
				// tiers one to five. Trinkets use pairs: 1-2, 3-4, 5-6, 7-8 and 9 or more. For
				// example, a trinket of rank 3 gets the same color as a non-trinket of rank 2. A
				// negative rank matches no branch and leaves the border as it was.
				if (DB.inventory [i].rank == 0) {
					inventoryBorders [i].enabled = false;
				} else if ((DB.inventory [i].rank == 1 && DB.items.items [(int)DB.inventory [i].id].itemType != ItemType.trinket) || ((DB.inventory [i].rank >= 1 && DB.inventory [i].rank <= 2) && DB.items.items [(int)DB.inventory [i].id].itemType == ItemType.trinket)) {
					inventoryBorders [i].enabled = true;
					inventoryBorders [i].color = new Color (0.125f, 0.718f, 0.109f);
				} else if ((DB.inventory [i].rank == 2 && DB.items.items [(int)DB.inventory [i].id].itemType != ItemType.trinket) || ((DB.inventory [i].rank >= 3 && DB.inventory [i].rank <= 4) && DB.items.items [(int)DB.inventory [i].id].itemType == ItemType.trinket)) {
					inventoryBorders [i].enabled = true;
					inventoryBorders [i].color = new Color (0, 0.59f, 0.887f);
				} else if ((DB.inventory [i].rank == 3 && DB.items.items [(int)DB.inventory [i].id].itemType != ItemType.trinket) || ((DB.inventory [i].rank >= 5 && DB.inventory [i].rank <= 6) && DB.items.items [(int)DB.inventory [i].id].itemType == ItemType.trinket)) {
					inventoryBorders [i].enabled = true;
					inventoryBorders [i].color = new Color (0.593f, 0.23f, 0.914f);
				} else if ((DB.inventory [i].rank == 4 && DB.items.items [(int)DB.inventory [i].id].itemType != ItemType.trinket) || ((DB.inventory [i].rank >= 7 && DB.inventory [i].rank <= 8) && DB.items.items [(int)DB.inventory [i].id].itemType == ItemType.trinket)) {
					inventoryBorders [i].enabled = true;
					inventoryBorders [i].color = new Color (0.746f, 0.48f, 0f);
				} else if ((DB.inventory [i].rank >= 5 && DB.items.items [(int)DB.inventory [i].id].itemType != ItemType.trinket) || ((DB.inventory [i].rank >= 9) && DB.items.items [(int)DB.inventory [i].id].itemType == ItemType.trinket)) {
					inventoryBorders [i].enabled = true;
					inventoryBorders [i].color = new Color (0.886f, 0.05f, 0.05f);
				}
				
				if (itemTypeMatches) {
					inventoryIconsRed [i].enabled = false;
				} else {
					inventoryIconsRed [i].enabled = true;
				}
				
			}
			
		}
		
	}//end updateInventory()

	/// <summary>
	/// Redraws the selected hero's four equipped items with the same icon cache and rank border
	/// tiers as the inventory, but with no red overlay. With no hero selected, the gear icons keep
	/// what they last showed.
	/// </summary>
	private void updateGear() {
		
		if (selectedHeroSlot > -1) {
			
			int heroType = (int)DB.activeParty [selectedHeroSlot];
			
			for (int i = 0; i < 4; i++) {
				
				if (DB.heroes.heroes [heroType].equipment [i].id == itemID.empty) {
					gearIcons [i].enabled = false;
					gearBorders [i].enabled = false;
				} else {
					
					gearIcons [i].enabled = true;
					
					string spriteName = DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].icon;
					if (spriteName == "") {
						spriteName = "sword1";
					}				
					
					if (gearSpriteNames [i] != spriteName) {
						gearIcons [i].sprite = Resources.Load<Sprite> ("ItemIcons/" + spriteName);
						gearSpriteNames [i] = spriteName;
					}
					
					if (DB.heroes.heroes [heroType].equipment [i].rank == 0) {
						gearBorders [i].enabled = false;
					} else if ((DB.heroes.heroes [heroType].equipment [i].rank == 1 && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType != ItemType.trinket) || ((DB.heroes.heroes [heroType].equipment [i].rank >= 1 && DB.heroes.heroes [heroType].equipment [i].rank <= 2) && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType == ItemType.trinket)) {
						gearBorders [i].enabled = true;
						gearBorders [i].color = new Color (0.125f, 0.718f, 0.109f);
					} else if ((DB.heroes.heroes [heroType].equipment [i].rank == 2 && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType != ItemType.trinket) || ((DB.heroes.heroes [heroType].equipment [i].rank >= 3 && DB.heroes.heroes [heroType].equipment [i].rank <= 4) && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType == ItemType.trinket)) {
						gearBorders [i].enabled = true;
						gearBorders [i].color = new Color (0, 0.59f, 0.887f);
					} else if ((DB.heroes.heroes [heroType].equipment [i].rank == 3 && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType != ItemType.trinket) || ((DB.heroes.heroes [heroType].equipment [i].rank >= 5 && DB.heroes.heroes [heroType].equipment [i].rank <= 6) && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType == ItemType.trinket)) {
						gearBorders [i].enabled = true;
						gearBorders [i].color = new Color (0.593f, 0.23f, 0.914f);
					} else if ((DB.heroes.heroes [heroType].equipment [i].rank == 4 && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType != ItemType.trinket) || ((DB.heroes.heroes [heroType].equipment [i].rank >= 7 && DB.heroes.heroes [heroType].equipment [i].rank <= 8) && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType == ItemType.trinket)) {
						gearBorders [i].enabled = true;
						gearBorders [i].color = new Color (0.746f, 0.48f, 0f);
					} else if ((DB.heroes.heroes [heroType].equipment [i].rank >= 5 && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType != ItemType.trinket) || ((DB.heroes.heroes [heroType].equipment [i].rank >= 9) && DB.items.items [(int)DB.heroes.heroes [heroType].equipment [i].id].itemType == ItemType.trinket)) {
						gearBorders [i].enabled = true;
						gearBorders [i].color = new Color (0.886f, 0.05f, 0.05f);
					}
					
				}
				
			}//end for
			
		}
		
	}// end updateGear()

	/// <summary>
	/// Redraws the merchant grid like the inventory. Usability is checked against all four of the
	/// selected hero's gear slots, because there is no drag case here.
	/// </summary>
	private void updateMerchant() {
		
		for (int i = 0; i < merchantIcons.Length; i++) {
			
			if (DB.merchant [i].id == itemID.empty) {
				merchantIcons [i].enabled = false;
				merchantIconsRed [i].enabled = false;
				merchantBorders [i].enabled = false;
			} else {
				
				merchantIcons [i].enabled = true;
				
				string spriteName = DB.items.items [(int)DB.merchant [i].id].icon;
				if (spriteName == "") {
					spriteName = "sword1";
				}				
				
				if (merchantSpriteNames [i] != spriteName) {
					merchantIcons [i].sprite = Resources.Load<Sprite> ("ItemIcons/" + spriteName);
					merchantSpriteNames [i] = spriteName;
				}
				
				bool itemTypeMatches = false;
				
				// heroType comes straight from selectedHeroSlot, with no check for a missing
				// selection as in updateInventory.
				int heroType = (int)DB.activeParty [selectedHeroSlot];
				
				for (int j = 0; j < 4; j++) {
					
					for (int k = 0; k < DB.heroes.heroes [heroType].itemPermissions [j].itemTypes.Length; k++) {
						
						if (DB.heroes.heroes [heroType].itemPermissions [j].itemTypes [k] == DB.items.items [(int)DB.merchant [i].id].itemType) {
							itemTypeMatches = true;
						}
						
					}
					
				}
				
				// Items of type cache never get the red overlay, whatever the hero's permissions.
				if (itemTypeMatches || (DB.items.items [(int)DB.merchant [i].id].itemType == ItemType.cache)) {
					merchantIconsRed [i].enabled = false;
				} else {
					merchantIconsRed [i].enabled = true;
				}
				
				// Caches always get the top-tier color, checked before rank, so their rank has no
				// effect on the border.
				if (DB.items.items [(int)DB.merchant [i].id].itemType == ItemType.cache) {
					merchantBorders [i].enabled = true;
					merchantBorders [i].color = new Color (0.886f, 0.05f, 0.05f);
				} else if (DB.merchant [i].rank == 0) {
					merchantBorders [i].enabled = false;
				} else if ((DB.merchant [i].rank == 1 && DB.items.items [(int)DB.merchant [i].id].itemType != ItemType.trinket) || ((DB.merchant [i].rank >= 1 && DB.merchant [i].rank <= 2) && DB.items.items [(int)DB.merchant [i].id].itemType == ItemType.trinket)) {
					merchantBorders [i].enabled = true;
					merchantBorders [i].color = new Color (0.125f, 0.718f, 0.109f);
				} else if ((DB.merchant [i].rank == 2 && DB.items.items [(int)DB.merchant [i].id].itemType != ItemType.trinket) || ((DB.merchant [i].rank >= 3 && DB.merchant [i].rank <= 4) && DB.items.items [(int)DB.merchant [i].id].itemType == ItemType.trinket)) {
					merchantBorders [i].enabled = true;
					merchantBorders [i].color = new Color (0, 0.59f, 0.887f);
				} else if ((DB.merchant [i].rank == 3 && DB.items.items [(int)DB.merchant [i].id].itemType != ItemType.trinket) || ((DB.merchant [i].rank >= 5 && DB.merchant [i].rank <= 6) && DB.items.items [(int)DB.merchant [i].id].itemType == ItemType.trinket)) {
					merchantBorders [i].enabled = true;
					merchantBorders [i].color = new Color (0.593f, 0.23f, 0.914f);
				} else if ((DB.merchant [i].rank == 4 && DB.items.items [(int)DB.merchant [i].id].itemType != ItemType.trinket) || ((DB.merchant [i].rank >= 7 && DB.merchant [i].rank <= 8) && DB.items.items [(int)DB.merchant [i].id].itemType == ItemType.trinket)) {
					merchantBorders [i].enabled = true;
					merchantBorders [i].color = new Color (0.746f, 0.48f, 0f);
				} else if ((DB.merchant [i].rank >= 5 && DB.items.items [(int)DB.merchant [i].id].itemType != ItemType.trinket) || ((DB.merchant [i].rank >= 9) && DB.items.items [(int)DB.merchant [i].id].itemType == ItemType.trinket)) {
					merchantBorders [i].enabled = true;
					merchantBorders [i].color = new Color (0.886f, 0.05f, 0.05f);
				}
				
			}
			
		}
		
	}

}//end class
