/*
 * Turns one frame of touch or emulated mouse input into main-menu actions. Press, hold and release
 * are found by comparing TouchCount with previousFrameTouchCount. On a press, raycasts pick a
 * button action and note which item slot, stats view or party strip was touched. On held frames,
 * movement past draggingThreshold becomes map, stats or party scrolling, or lifts an item into
 * dragMode. On release, taps select pins, heroes, items or stats, and drops swap, buy or sell
 * through the DB arrays. State carries across frames in contactPosition, the dragging* flags, the
 * grabbed* indices and dragMode, so the method must run exactly once per frame.
 */
using UnityEngine;

public partial class MainMenu : Photon.MonoBehaviour{
	/// <summary>
	/// Runs in a fixed order: it ticks the timers, reads the touch, handles the pressed and held
	/// cases under menuMode == 0, then runs one release branch from an else-if chain, and finally
	/// reads the on-screen keyboard. Only the first matching release branch runs, so the order of
	/// those branches decides which one wins.
	/// </summary>
	void playerInput(){
		// The release handlers for taps need deadenInput <= 0. A value of 0.5 therefore blocks
		// taps for about half a second of frames, for example about 30 frames at 60 fps.
		if(deadenInput>0f)deadenInput -= Time.deltaTime;
		// Cleared every frame; the dragMode hover code below turns it back on only on frames where
		// the dragged bag item is over the merchant, so the glow follows the hover.
		if(merchantGlow.enabled)merchantGlow.enabled = false;
		// Keeping last frame's count before the reset gives two edges: a press is previous 0 and
		// current above 0, and a release is previous above 0 and current 0.
		previousFrameTouchCount = TouchCount;
		TouchCount = 0;
		// In these players the left mouse button stands in for one finger. The position is read
		// every frame, even with the button up, so a release tap uses the cursor position at
		// release.
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsPlayer){//touch emulation
			if(Input.GetMouseButton(0)){
				TouchCount = 1;
			}
			TouchPosition = Input.mousePosition;
		}else{//touch
			// On real touch devices TouchPosition is only refreshed below while a finger is down.
			// On the release frame it therefore still holds the last touched position, which the
			// release raycasts rely on.
			TouchCount = Input.touchCount;
		}
		AndroidInput();//only runs on android
		if(TouchCount > 0){
			// Only touch 0 is ever used. Extra fingers raise TouchCount but do not change the
			// position.
			if(Application.platform!= RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsPlayer){//non-emulator touch:
				TouchPosition = Input.GetTouch(0).position;
			}
			// Tutorial dialogs set menuMode to -1, which turns off all press and hold handling.
			// The release branches further down sit outside this check, so they still run.
			if(menuMode == 0){
				if(previousFrameTouchCount == 0){//first frame of touch:
					// contactPosition is the anchor for every drag threshold and drag offset until
					// the next press.
					contactPosition = TouchPosition;
					// The map drag adds its offset to this start position instead of the current
					// one, so the offset does not build up frame after frame.
					if(menuState == "map")mapStartPosition = mapSlider.localPosition;
					ray = cameraLens.ScreenPointToRay (TouchPosition);//Cast a ray at the touch position.
					// Button hits are matched by the hit transform's name. The extra conditions on
					// each branch decide whether a named button is live in the current menuState.
					if(Physics.Raycast (ray, out hit, 25f, layerMask)){//if(hit something)
						// On the map the exit button goes back to the main menu. Anywhere else it
						// fades out, sets a level load to "title" and disconnects.
						if(hit.transform.name == "buttonExit"){//exit button:
							PlaySound(0);
							mainButtonFlashers[0].color = new Color(1f, 1f, 1f, 1f);
							if(menuState == "map"){
								// Undoes what the battle branch does when it opens the map: there
								// the room is closed and lockPartyChanges is sent as true.
								PhotonNetwork.room.IsOpen = true;
								menuState = "main";
								UISliders[0].show = true;
								UISliders[2].show = true;
								UISliders[3].show = true;
								UISliders[11].show = true;
								UISliders[27].show = true;
								UISliders[31].show = true;
								mapGroup.position = new Vector3(mapGroup.position.x, -100f, mapGroup.position.z);
								// Any quest pin left open is closed so the map is reset the next
								// time it is shown.
								for(int i=0;i<questPins.Length;i++){
									if(questPins[i].isOpen)questPins[i].close();
								}
								// PhotonTargets.All also runs the RPC on this client, so the local
								// lock is cleared as well.
								photonView.RPC("lockPartyChanges", PhotonTargets.All, false);
								// Slider 26 is only brought back while online, the same condition
								// used by the other branches that show it.
								if (PhotonNetwork.connected && !PhotonNetwork.offlineMode)UISliders[26].show = true;
							}else{
								// Leaving during tutorial step 103 sets the tutorial back to step
								// 100 and restarts its timer.
								if(DB.tutorialProgress == 103){DB.tutorialProgress = 100;tutorialTimer = 0;}
								fade = true;
								// menuMode -1 stops any further presses while the fade and
								// levelLoadTimer run.
								menuMode = -1;
								levelToLoad = "title";
								levelLoadTimer = 1.1f;
								DB.multiplayer = false;
                                PhotonNetwork.Disconnect();
							}
						}else if(menuState == "partySelect" && UISliders[23].show && hit.transform.name == "selectButton"){//party select fill:
							fillPartySlot();
						}else if(menuState == "partySelect" && UISliders[24].show && hit.transform.name == "removeButton"){//party select remove:
							emptyPartySlot();
						}else if(menuState == "partySelect" && UISliders[25].show && hit.transform.name == "hireButton"){//party select hire:
							hire();
						}else if(menuState == "enchant" && upgradeButton.enabled && hit.transform.name == "upgradeButton"){//upgrade button
							upgradeSelectedItem();
						}else if(menuState == "talents" && UISliders[18].show && hit.transform.name == "learnactive"){
							unlockNextActive();
						}else if(menuState == "talents" && UISliders[20].show && hit.transform.name == "learnPassive"){
							learnTalent();
						}else if(menuState == "talents" && UISliders[21].show && hit.transform.name == "unlearnPassive"){
							unlearnTalent();
						}else if(hit.transform.name == "backToMain"){//back to main menu
							ready = true;
							// Reads four activeParty entries, so activeParty must hold at least
							// four heroes.
							photonView.RPC("sendPartyFrame",PhotonTargets.Others,(int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
							updatePortraits (0, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
							// Tutorial step 106 moves to 107: a dialog opens, the finger points at
							// UISliders[2]'s transform, and squelchTutorialInput is set.
							if(DB.tutorialProgress == 106 && tutorialDialog!=null){
								tutorialDialog.changeString(DB.tutorialStrings[20]);tutorialDialog.show = true; menuMode = -1; DB.tutorialProgress = 107; tutorialFinger.activate(UISliders[2].myTransform, UISliders[2].myTransform, Vector3.zero, Vector3.zero);squelchTutorialInput = true;//tutorial dialog
							}
							// An x of -100 puts the glow off screen. The file uses this position
							// throughout to mean the glow is hidden.
							itemSelectGlow.position = new Vector3(-100f, 0f, 0f);
							updateDescription((int)itemID.empty, 0, -1);
							selectHero(-1);
							menuState = "main";
							PlaySound(0);
							mainButtonFlashers[2].color = new Color(1f, 1f, 1f, 1f);
							// Shows the main-menu slider set and hides every submenu slider,
							// including show2 on slider 4.
							UISliders[0].show = true;
							UISliders[1].show = true;
							UISliders[2].show = true;
							UISliders[3].show = true;
							UISliders[11].show = true;
							UISliders[27].show = true;
							UISliders[4].show = false;
							UISliders[4].show2 = false;
							UISliders[5].show = false;
							UISliders[6].show = false;
							UISliders[7].show = false;
							UISliders[8].show = false;
							UISliders[9].show = false;
							UISliders[10].show = false;
							UISliders[12].show = false;
							UISliders[13].show = false;
							UISliders[14].show = false;
							UISliders[15].show = false;
							UISliders[16].show = false;
							UISliders[22].show = false;
							UISliders[23].show = false;
							UISliders[24].show = false;
							UISliders[25].show = false;
							if(PhotonNetwork.connected && !PhotonNetwork.offlineMode)UISliders[26].show = true;
						}else if(hit.transform.name == "buttonSkill" && partyTutorialComplete){//equip:	guns and blade sprite
							ready = false;
							photonView.RPC("sendPartyFrame",PhotonTargets.Others,(int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
							updatePortraits (0, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
							menuState = "equip";
							selectHero(0);
							// deadenInput blocks release taps for half a second, so the same
							// touch that opened a screen cannot also select an item on it.
							deadenInput = 0.5f;
							updateDescription((int)itemID.empty, 0, -1);
							mainButtonFlashers[1].color = new Color(1f, 1f, 1f, 1f);
							subMenuLights[0].enabled = true;
							subMenuLights[1].enabled = false;
							subMenuLights[2].enabled = false;
							subMenuLights[3].enabled = false;
							UISliders[0].show = false;
							UISliders[1].show = false;
							UISliders[2].show = false;
							UISliders[3].show = false;
							// When topCurrencyAlwaysShown is set, slider 11 stays visible across
							// screen changes.
							if(!topCurrencyAlwaysShown)UISliders[11].show = false;
							UISliders[27].show = false;
							UISliders[26].show = false;
							UISliders[4].show = true;
							UISliders[4].show2 = false;
							UISliders[5].show = true;
							UISliders[6].show = true;
							UISliders[7].show = true;
							UISliders[8].show = true;
							UISliders[12].show = true;
							// The body text is emptied and descriptionBodyHead goes back to 0. The
							// help text is stored in descriptionBodyTarget, not written into
							// descriptionBody itself.
							descriptionTitle.text = "装备";
							descriptionBody.text = string.Empty;
							trinketDetailsField.text = string.Empty;
							trinketDetailsTarget = string.Empty;
							descriptionBodyHead = 0;
							descriptionBodyTarget = "点击头像选择英雄.把道具从背包拖动到\n装备栏进行装备.属性的变化可以通过悬停预览.";
							// Tutorial step 205 moves to 206, hides the finger and blocks input
							// behind a dialog.
							if(DB.tutorialProgress == 205 && tutorialDialog!=null){
								menuMode = -1;
								tutorialDialog.changeString(DB.tutorialStrings[27]);tutorialDialog.show = true;tutorialFinger.active = false;DB.tutorialProgress = 206;squelchTutorialInput = true;
							}
						}else if(hit.transform.name == "equipbutton" && !subMenuLights[0].enabled){//equip button
							// The enchant screen can show preview stats with the preview flag set.
							// Leaving it recompiles the selected hero's real stats so no preview
							// is left on screen.
							if(menuState == "enchant" && selectedHeroSlot != -1){
								updateStats(DB.compileStats(DB.activeParty[selectedHeroSlot]), false);
							}
							deadenInput = 0.5f;
							menuState = "equip";
							subMenuLights[0].enabled = true;
							subMenuLights[1].enabled = false;
							subMenuLights[2].enabled = false;
							subMenuLights[3].enabled = false;
							PlaySound(0);
							itemSelectGlow.position = new Vector3(-100f, 0f, 0f);
							updateDescription((int)itemID.empty, 0, -1);
							UISliders[4].show = true;
							UISliders[5].show = true;
							UISliders[6].show = true;
							UISliders[7].show = true;
							UISliders[8].show = true;
							UISliders[4].show2 = false;
							UISliders[9].show = false;
							UISliders[10].show = false;
							UISliders[13].show = false;
							UISliders[14].show = false;
							UISliders[15].show = false;
							UISliders[16].show = false;
							descriptionTitle.text = "装备";
							descriptionBody.text = string.Empty;
							trinketDetailsField.text = string.Empty;
							trinketDetailsTarget = string.Empty;
							descriptionBodyHead = 0;
							descriptionBodyTarget = "点击头像选择英雄.把道具从背包拖动到\n装备栏进行装备.属性的变化可以通过悬停预览.";
						}else if(hit.transform.name == "talentsbutton" && !subMenuLights[1].enabled){//talents button
							if(menuState == "enchant" && selectedHeroSlot != -1){
								updateStats(DB.compileStats(DB.activeParty[selectedHeroSlot]), false);
							}
							deadenInput = 0.5f;
							menuState = "talents";
							PlaySound(0);
							itemSelectGlow.position = new Vector3(-100f, 0f, 0f);
							updateDescription((int)itemID.empty, 0, -1);
							subMenuLights[0].enabled = false;
							subMenuLights[1].enabled = true;
							subMenuLights[2].enabled = false;
							subMenuLights[3].enabled = false;
							UISliders[4].show2 = false;
							UISliders[6].show = false;
							UISliders[7].show = false;
							UISliders[9].show = false;
							UISliders[10].show = false;
							UISliders[13].show = false;
							UISliders[14].show = false;
							UISliders[4].show = true;
							UISliders[5].show = true;
							// The talents slider 15 is shown only when topCurrencyAlwaysShown is
							// false.
							if(!topCurrencyAlwaysShown)UISliders[15].show = true;
							UISliders[16].show = true;
							descriptionTitle.text = "天赋";
							descriptionBody.text = string.Empty;
							trinketDetailsField.text = string.Empty;
							trinketDetailsTarget = string.Empty;
							descriptionBodyHead = 0;
							descriptionBodyTarget = "获得新的主动和被动技能.\n点击技能获得更多信息.";
						}else if(hit.transform.name == "shopbutton" && !subMenuLights[2].enabled){//shop button
							if(menuState == "enchant" && selectedHeroSlot != -1){
								updateStats(DB.compileStats(DB.activeParty[selectedHeroSlot]), false);
							}
							deadenInput = 0.5f;
							menuState = "shop";
							PlaySound(0);
							subMenuLights[0].enabled = false;
							subMenuLights[1].enabled = false;
							subMenuLights[2].enabled = true;
							subMenuLights[3].enabled = false;
							updateInventory();
							itemSelectGlow.position = new Vector3(-100f, 0f, 0f);
							updateDescription((int)itemID.empty, 0, -1);
							UISliders[5].show = false;
							UISliders[6].show = false;
							UISliders[13].show = false;
							UISliders[14].show = false;
							UISliders[15].show = false;
							UISliders[16].show = false;
							UISliders[4].show = true;
							UISliders[4].show2 = true;
							UISliders[7].show = true;
							UISliders[9].show = true;
							if(!topCurrencyAlwaysShown)UISliders[10].show = true;
							descriptionTitle.text = "商人";
							descriptionBody.text = string.Empty;
							trinketDetailsField.text = string.Empty;
							trinketDetailsTarget = string.Empty;
							descriptionBodyHead = 0;
							descriptionBodyTarget = "购买物品通过拖放它们到你的背包,\n或者通过拖拽你的物品卖给商人窗口.";
						}else if(hit.transform.name == "enchantbutton" && !subMenuLights[3].enabled){//enchant button
							deadenInput = 0.5f;
							menuState = "enchant";
							PlaySound(0);
							itemSelectGlow.position = new Vector3(-100f, 0f, 0f);
							updateDescription((int)itemID.empty, 0, -1);
							subMenuLights[0].enabled = false;
							subMenuLights[1].enabled = false;
							subMenuLights[2].enabled = false;
							subMenuLights[3].enabled = true;
							UISliders[5].show = true;
							UISliders[6].show = true;
							UISliders[7].show = true;
							UISliders[13].show = true;
							if(!topCurrencyAlwaysShown) UISliders[14].show = true;
							UISliders[4].show = false;
							UISliders[4].show2 = false;
							UISliders[9].show = false;
							UISliders[10].show = false;
							UISliders[15].show = false;
							UISliders[16].show = false;
						}else if(hit.transform.name == "heroslot1" && partyTutorialComplete){//hero slot:
							if(menuState!="main"){
								selectHero(0);
							}else{
								openPartySelect (0);
							}
						}else if(hit.transform.name == "heroslot2" && partyTutorialComplete){
							if(menuState!="main"){
								selectHero(1);
							}else{
								openPartySelect (1);
							}
						}else if(hit.transform.name == "heroslot3"){
							if(menuState!="main"){
								selectHero(2);
							}else{
								openPartySelect (2);
							}
						}else if(hit.transform.name == "heroslot4"){
							if(menuState!="main"){
								selectHero(3);
							}else{
								openPartySelect (3);
							}
						}else if(hit.transform.name == "buttonBattle" && partyTutorialComplete){//start game:
							if(PhotonNetwork.isMasterClient){
								// When the check fails, a missing ready state is reported before
								// party size. Each error plays sound 6 and shows its text for
								// showError seconds.
								if(allPlayersReady && partySizeAppropriate){
									// Closing the room for the map stage is undone by the map's
									// exit button.
									PhotonNetwork.room.IsOpen = false;
									menuState = "map";
									mapJustOpened = true;
									mainButtonFlashers[3].color = new Color(1f, 1f, 1f, 1f);
									UISliders[0].show = false;
									UISliders[2].show = false;
									UISliders[3].show = false;
									UISliders[11].show = false;
									UISliders[27].show = false;
									UISliders[31].show = false;
									UISliders[26].show = false;
									mapGroup.position = new Vector3(mapGroup.position.x, 0f, mapGroup.position.z);
									// Goes through zones 0 to 4. A zone qualifies when its boss is
									// alive and it has at least two generated quests, or when it
									// is zone 4 with its boss defeated and at least two quests.
									// For each qualifying zone, the pin of quest 1's map becomes
									// closestPin and mapSlider is shifted by minus that pin's
									// world x and y. closestPin ends up as the last qualifying
									// zone's pin.
									for(int i = 0; i < 5; i++){
										if( ( (!DB.zones.zones[i].bossDefeated && DB.zones.zones[i].generatedQuests.Length >= 2) || (DB.zones.zones[i].bossDefeated && (i == 4) && DB.zones.zones[i].generatedQuests.Length >= 2) )
										){
											closestPin = questPins[DB.zones.zones[i].maps[DB.zones.zones[i].generatedQuests[1].map].questPin]; 
											mapSlider.position += new Vector3(-closestPin.myTransform.position.x, -closestPin.myTransform.position.y, 0f);
										}
									}
									// The map fader starts fully opaque black.
									mapFader.material.color = new Color(0f, 0f, 0f, 1f);mapFader.enabled = true;
									// Sent to All so every client locks party changes while the
									// map is open.
									photonView.RPC("lockPartyChanges", PhotonTargets.All, true);
									// Tutorial step 108 moves to 109 with its dialog.
									if(DB.tutorialProgress == 108 && tutorialDialog!=null){
										tutorialFinger.active = false;
										menuMode = -1;
										DB.tutorialProgress = 109;tutorialDialog.changeString(DB.tutorialStrings[21]);tutorialDialog.show = true;squelchTutorialInput = true;
									}
									// The arena tutorial fires once, at level 12 or above; setting
									// arenaTutorial to 1 stops it from firing again.
									if(DB.arenaTutorial == 0 && DB.level >= 12 && tutorialDialog!=null){
										menuMode = -1;
										DB.arenaTutorial = 1;
										tutorialDialog.changeString(DB.tutorialStrings[31]);tutorialDialog.show = true;
									}
								}else if(!allPlayersReady){
									PlaySound(6);
									mainButtonFlashers[3].color = new Color(1f, 1f, 1f, 1f);
									showError = 3f;errorText.text = "等待其他玩家就绪...";
								}else if(!partySizeAppropriate){
									PlaySound(6);
									mainButtonFlashers[3].color = new Color(1f, 1f, 1f, 1f);
									showError = 3.5f;errorText.text = "不能超过4英雄\n删除一些队员继续.";
								}
							}
						}else if(hit.transform.name == "buttonMulti" && !multiButtonOff && partyTutorialComplete){//multiplayer mode:
							PlaySound(0);
							mainButtonFlashers[4].color = new Color(1f, 1f, 1f, 1f);
							multiButtonOff = true;
							if(PhotonNetwork.offlineMode){//go online mode:
								PhotonNetwork.offlineMode = false;
								multiButton.sprite = multiButtons[1];
								noticeText.text = "连接中...";
								UISliders[26].show = true;
								// The connection is pinned to the server for the region stored at
								// DB.region before connecting.
								PhotonNetwork.OverrideBestCloudServer(DB.regions[DB.region].theRegion);//override previously selected local connection
								// Photon only matches clients that use the same version string in
								// ConnectUsingSettings.
								PhotonNetwork.ConnectUsingSettings("1.1.1");//version
							}else{//go offline mode:
								UISliders[26].show = false;
								noticeText.text = "断开中...";
								DB.multiplayer = false;
                                PhotonNetwork.Disconnect();
								multiButton.sprite = multiButtons[0];
							}
						}
					}
					// Runs after the button raycast even if a button was hit, with a shorter range
					// of 10 on itemMask. It records which bag, gear or merchant slot the press
					// landed on. Setting i to 999 ends each loop at the first match.
					if(menuState != "main" && Physics.Raycast (ray, out hit, 10f, itemMask)){//if(hit an item)
						grabbedGear = -1;
						grabbedInv = -1;
						grabbedShop = -1;
						for(int i = 0; i < inventoryIcons.Length; i++){
							if(hit.transform == inventoryIcons[i].transform){
								grabbedInv = i;
								i = 999;
							}
						}
						for(int i = 0; i < gearIcons.Length; i++){
							if(hit.transform == gearIcons[i].transform){
								grabbedGear = i;
								i = 999;
							}
						}
						for(int i = 0; i < merchantIcons.Length; i++){
							if(hit.transform == merchantIcons[i].transform){
								grabbedShop = i;
								i = 999;
							}
						}
					}
					// draggingStats 0 means the press landed on the stats view. It becomes 1 only
					// after the touch passes draggingThreshold.
					if(menuState != "partySelect" && menuState != "main" && Physics.Raycast (ray, out hit, 20f, statWindowMask)){//if(hit statsView)
						draggingStats = 0;
						statsStartPosition = statSlider.localPosition;
					}
					// Same arming step for the party strip, which can only be touched in
					// partySelect.
					if(menuState == "partySelect" && Physics.Raycast (ray, out hit, 30f, partySwipeMask)){//if(hit Party)
						draggingParty = 0;
						partyStartPosition = partySlider.localPosition;
					}
				}
				else if(menuState == "map" && previousFrameTouchCount != 0 && draggingMap == 0){
					// Example: if draggingThreshold were 10 pixels, a touch that moves from (100,
					// 200) to (106, 208) has covered distance 10 and starts the drag.
					if(Vector2.Distance(contactPosition, TouchPosition) >= draggingThreshold){//start dragging map as it has moved past the dragging threshold:;
						// squelchMapLockon is cleared so the map stops holding its position on a
						// pin while it is being dragged.
						draggingMap = 1;squelchMapLockon = false;
					}
				}
				else if(previousFrameTouchCount != 0 && draggingStats == 0){
					if(Vector2.Distance(contactPosition, TouchPosition) >= draggingThreshold){//start dragging stats as big slider has moved past the dragging threshold:;
						draggingStats = 1;
					}
				}
				else if(previousFrameTouchCount != 0 && draggingParty == 0){
					if(Vector2.Distance(contactPosition, TouchPosition) >= draggingThreshold){//start dragging party as big slider has moved past the dragging threshold:;
						draggingParty = 1;
						// Once the party strip starts moving, the description and the select,
						// remove and hire sliders are hidden until a hero is snapped on release.
						updateDescription((int)itemID.empty, 0, -1);
						UISliders[23].show = false;
						UISliders[24].show = false;
						UISliders[25].show = false;
					}
				}else if(draggingMap == 1){
					// The offset is the world-space distance between the contact and current
					// points, scaled by 0.72 and added to mapStartPosition. The y value is clamped
					// between mapBottomBounds.y and mapTopBounds.y, and the x value between
					// mapTopBounds.x and mapBottomBounds.x.
					Vector3 prevT = cameraLens.ScreenToWorldPoint(new Vector3(contactPosition.x, contactPosition.y, 0f));
					Vector3 newT = cameraLens.ScreenToWorldPoint(new Vector3(TouchPosition.x, TouchPosition.y, 0f));
					Vector3 deltaT = (newT-prevT)*0.72f;
					Vector3 desiredPos = mapStartPosition + deltaT;
					if(desiredPos.y>mapTopBounds.localPosition.y){
						desiredPos = new Vector3(desiredPos.x, mapTopBounds.localPosition.y, desiredPos.z);
					}else if(desiredPos.y < mapBottomBounds.localPosition.y){
						desiredPos = new Vector3(desiredPos.x, mapBottomBounds.localPosition.y, desiredPos.z);
					}
					if(desiredPos.x < mapTopBounds.localPosition.x){
						desiredPos = new Vector3(mapTopBounds.localPosition.x, desiredPos.y, desiredPos.z);
					}else if(desiredPos.x > mapBottomBounds.localPosition.x){
						desiredPos = new Vector3(mapBottomBounds.localPosition.x, desiredPos.y, desiredPos.z);
					}
					// A lerp factor of 15 times deltaTime moves the slider a share of the
					// remaining gap each frame, for example 15/60 = 0.25 at 60 fps.
					mapSlider.localPosition = Vector3.Lerp(mapSlider.localPosition, desiredPos, 15f * Time.deltaTime);
				}else if(previousFrameTouchCount != 0 && !dragMode && draggingStats == -1 && draggingParty == -1){//drag an item:
					if(grabbedGear != -1 || grabbedInv!= -1 || grabbedShop != -1){
						if(Vector2.Distance(contactPosition, TouchPosition) >= draggingThreshold){
							// Lifting an item empties its source slot in DB at once and keeps the
							// item only in grabbedItemID, grabbedItemRank and
							// grabbedItemReturnPrice. Every drop path must write those values back
							// somewhere.
							grabbedItemID = itemID.empty;
							grabbedItemRank = 0;//for drag mode grabbed icon... visuals
							if(selectedHeroSlot > -1){
								// The stats are cached before a gear item is removed, so hover
								// previews can be reverted to the hero's stats as they were at
								// pickup.
								cachedStats = DB.compileStats(DB.activeParty[selectedHeroSlot]);//for dragmode cancel visuals
							}
							if(grabbedInv != -1){
								grabbedItemID = DB.inventory[grabbedInv].id;
								grabbedItemRank = DB.inventory[grabbedInv].rank;
								grabbedItemReturnPrice = DB.inventory[grabbedInv].returnPrice;
								DB.inventory[grabbedInv].id=itemID.empty;
								DB.inventory[grabbedInv].rank=0;
								if(grabbedItemID != itemID.empty){
									draggedIcon.position = inventoryIcons[grabbedInv].transform.position;
									updateInventory();
								}
							}else if(grabbedGear != -1){
								// A gear grab indexes activeParty with selectedHeroSlot, so a hero
								// must already be selected.
								int heroNo = (int)DB.activeParty[selectedHeroSlot];
								grabbedItemID = DB.heroes.heroes[heroNo].equipment[grabbedGear].id;
								grabbedItemRank = DB.heroes.heroes[heroNo].equipment[grabbedGear].rank;
								grabbedItemReturnPrice = DB.heroes.heroes[heroNo].equipment[grabbedGear].returnPrice;
								DB.heroes.heroes[heroNo].equipment[grabbedGear].id=itemID.empty;
								DB.heroes.heroes[heroNo].equipment[grabbedGear].rank=0;
								if(grabbedItemID != itemID.empty){
									draggedIcon.position = gearIcons[grabbedGear].transform.position;
									updateInventory();
									updateGear();
								}
							}else if(grabbedShop != -1){
								grabbedItemID = DB.merchant[grabbedShop].id;
								grabbedItemRank = DB.merchant[grabbedShop].rank;
								grabbedItemReturnPrice = DB.merchant[grabbedShop].returnPrice;
								DB.merchant[grabbedShop].id=itemID.empty;
								DB.merchant[grabbedShop].rank=0;
								if(grabbedItemID != itemID.empty){
									draggedIcon.position = merchantIcons[grabbedShop].transform.position;
									updateMerchant();
								}
							}
							// Pressing an empty slot writes empty over empty and never sets
							// dragMode. The grabbed indices stay set until the release tap clears
							// them.
							if(grabbedItemID != itemID.empty){
								dragMode = true;
								updateDescription((int)grabbedItemID, grabbedItemRank, grabbedItemReturnPrice);
								// An item with an empty icon name falls back to the sprite
								// "sword1" under the ItemIcons resources path.
								string iconName = DB.items.items[(int)grabbedItemID].icon;if(iconName == string.Empty){iconName = "sword1";}
								draggedIconRend.sprite = Resources.Load<Sprite>("ItemIcons/"+iconName);
								gearSlotHints();
								// Arrow 0 is the hint for dragging from the bag in the shop. Arrow
								// 1 is the hint for a merchant item the player can afford; a
								// legendaryBox needs enough gold, crystals and skill points.
								if(grabbedInv > -1 && menuState == "shop"){
									merchantArrows[0].enabled = true;
								}else if( (grabbedShop > -1 && grabbedItemID != itemID.legendaryBox && DB.gold >= calculatePrice((int)grabbedItemID, grabbedItemRank, false))
								|| (grabbedShop > -1 && grabbedItemID == itemID.legendaryBox && DB.gold >= DB.items.legendaryGoldPrice && DB.crystals >= DB.items.legendaryCrystalPrice && DB.skillPoints >= DB.items.legendarySkillPrice)
								){
									merchantArrows[1].enabled = true;
								}
							}
						}
					}
				}else if(draggingStats == 1){//dragging the stats view after confirmation
					// The vertical movement is divided by screen height and scaled by 7.8 units.
					// Example: on a 1000-pixel screen, dragging from y 200 up to y 700 gives
					// deltaY -0.5, so the target is start + 3.9. With 16 stats it is clamped to
					// (16-10)*0.51 = 3.06.
					float deltaY = contactPosition.y - TouchPosition.y;
					deltaY /= Screen.height;
					Vector3 desiredPos = statsStartPosition - new Vector3(0f, deltaY*7.8f, 0f);
					// Lists of 10 or fewer stats fit without scrolling and stay pinned at 0.
					if(desiredPos.y < 0f || totalStatsShown <= 10){
						desiredPos = new Vector3(desiredPos.x, 0f,desiredPos.z);
					}else if(desiredPos.y > (totalStatsShown-10)*0.51f){
						desiredPos = new Vector3(desiredPos.x, (totalStatsShown-10)*0.51f, desiredPos.z);//16 stats is 8.16 units, 
					}
					statSlider.localPosition = Vector3.Lerp(statSlider.localPosition, desiredPos, 10f * Time.deltaTime);
				}else if(draggingParty == 1){//dragging the party view after confirmation
					// Only horizontal movement counts, scaled by 1.45. There is no clamp here; the
					// release snap wraps the strip back into range.
					Vector3 start = cameraLens.ScreenToWorldPoint(new Vector3(contactPosition.x, 0, 0f));
					Vector3 end = cameraLens.ScreenToWorldPoint(new Vector3(TouchPosition.x, 0, 0f));
					float deltaX = (start.x-end.x)*1.45f;
					Vector3 desiredPos = partyStartPosition - new Vector3(deltaX,0f,0f);
					partySlider.localPosition = Vector3.Lerp(partySlider.localPosition, desiredPos, 10f*Time.deltaTime);
				}else if(dragMode){//move grabbed object:
					// The icon eases toward the touch point at depth 5, and the hover raycasts
					// reuse the same ray on the release frame.
					draggedIcon.position = Vector3.Lerp(draggedIcon.position, cameraLens.ScreenToWorldPoint(new Vector3(TouchPosition.x, TouchPosition.y, 5f)), Time.deltaTime*17f);
					ray = cameraLens.ScreenPointToRay (TouchPosition);//Cast a ray at the touch position.
					// The merchant target only applies to items taken from the bag. Gear and
					// merchant items skip straight to the slot check.
					if(grabbedInv > -1 && Physics.Raycast (ray, out hit, 10f, merchantMask)){//if(hit merchant)
						merchantGlow.enabled = true;
					}else if(Physics.Raycast (ray, out hit, 10f, itemMask)){//if(hit something)
						// validDestination decides whether hovering this slot shows the glow and
						// calls conItems. Any other hover restores cachedStats, so no preview is
						// left on screen.
						if(validDestination(hit.transform)){//move item and select spot:
							itemSelectGlow.position = hit.transform.position + new Vector3(0f, 0f, -0.3f);
							conItems();
						}else{//glow in neutral spot:
							itemSelectGlow.position = new Vector3(-100f, 0f, 0f);
							updateStats(cachedStats, false);//turn off previews
						}
					}else{//glow in neutral spot:
						itemSelectGlow.position = new Vector3(-100f, 0f, 0f);
						updateStats(cachedStats, false);//turn off previews
					}
				}
			}
		}
		else if(menuState == "map" && TouchCount == 0 && previousFrameTouchCount != 0 && draggingMap == 0){//drop the touch. tap or swipe? tap: select map pin
			if(mapJustOpened){
				mapJustOpened = false;
			}else{
				ray = cameraLens.ScreenPointToRay (TouchPosition);
				bool suppressAutoPin = false;
				// Pins are tested on questMask first, so a second tap on the pin already locked on
				// starts its quest instead of re-selecting it.
				if(Physics.Raycast (ray, out hit, 25f, questMask)){//raycast at unexpanded pins so player doesn't expand the auto-lockon pin
					// The hit collider sits two levels below the object that carries QuestPin.
					QuestPin tappedPin = hit.transform.parent.parent.gameObject.GetComponent<QuestPin>();
					if(tappedPin == closestPin){//if they are trying to expand/use the auto pin, expand it
						suppressAutoPin = true;
						int pullToSelect = 0;
						// The quest starts at the first pull entry equal to -1, or at 0 if there
						// is none. Example: pulls {3, -1, -1} gives pullToSelect 1. Setting i to
						// 10000 ends the loop.
						for(int i = 0; i < DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].pulls.Length; i++){
							if(DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].pulls[i] == -1){pullToSelect = i; i = 10000;}
						}
						// Sent to All so every client starts the same zone, quest, level, boss,
						// pull and arena values.
						photonView.RPC("StartQuest",PhotonTargets.All,closestPin.zone,closestPin.quest,DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].level,closestPin.boss, pullToSelect, closestPin.arena);//while game is beginning, lock out adding heroes and changing party members.  combat starting will unlock them when they complete.
					}
				}
				if(!suppressAutoPin){
					squelchMapLockon = false;
					// The tap becomes a world point at depth 14.454. The nearest pin with a zone
					// other than -1 within 2.3 units becomes closestPin; only a strictly closer
					// pin replaces it, so a tie keeps the earlier pin.
					Vector3 tapPosition = cameraLens.ScreenToWorldPoint(new Vector3(TouchPosition.x, TouchPosition.y, 14.454f));
					closestPin = null;
					for(int i = 0; i < questPins.Length; i++){
						if(questPins[i].zone != -1 && Vector3.Distance(questPins[i].myTransform.position, tapPosition) <= 2.3f){
							if(closestPin == null || (closestPin != null && Vector3.Distance(closestPin.myTransform.position, tapPosition) > Vector3.Distance(questPins[i].myTransform.position,tapPosition))){
								closestPin = questPins[i];
							}
						}
					}
					if(closestPin!=null){
						// squelchMapLockon is set only when a pin was found, and a drag clears it
						// again.
						squelchMapLockon = true;
					}
				}
			}
		}else if(menuState == "map" && TouchCount == 0 && previousFrameTouchCount != 0 && draggingMap == 1){//drop the touch after dragging the map
			// Ending a map drag also clears mapJustOpened, so the next tap after a drag is handled
			// normally.
			draggingMap = 0;
			mapJustOpened = false;
		}
		else if(menuState == "partySelect" && TouchCount == 0 && previousFrameTouchCount != 0 && draggingParty == 1){//drop the touch after dragging party; snap to a hero;
			// The strip is wrapped into the range -2.3*N to 0, where N is
			// heroSelectSprites.Length. Its x is then rounded to a multiple of 2.3, and the
			// negated multiple is the highlighted hero. Example: N = 5 and x = -5.9 gives -2.565,
			// which rounds to -3, so hero 3 is highlighted and the snap point is -6.9.
			draggingParty = -1;
			if(partySlider.localPosition.x>0f){//correct for wraparound too far to the right
				partySlider.localPosition = new Vector3( partySlider.localPosition.x-2.3f*heroSelectSprites.Length, partySlider.localPosition.y, partySlider.localPosition.z);
			}else if(partySlider.localPosition.x < -2.3*heroSelectSprites.Length){//wraparound too far to the left
				partySlider.localPosition = new Vector3( partySlider.localPosition.x+2.3f*heroSelectSprites.Length, partySlider.localPosition.y, partySlider.localPosition.z);
			}
			float indexNeeded = partySlider.localPosition.x/2.3f;
			// Unity's Mathf.Round sends exact .5 values to the even integer.
			indexNeeded = Mathf.Round(indexNeeded);
			highlightedHero = -(int)indexNeeded;
			// Example: N = 5 and x = 0.8 wraps to -10.7, which rounds to -5 and gives hero 5. With
			// 5 heroes that is out of range, so it resets to hero 0.
			if(highlightedHero >= DB.heroes.heroes.Length){highlightedHero = 0;}
			updateHeroDescription(highlightedHero);
			indexNeeded *= 2.3f;
			partySliderSnapPosition = new Vector3(indexNeeded , partySlider.localPosition.y, partySlider.localPosition.z);
		}else if(deadenInput <= 0f && menuState == "partySelect" && TouchCount == 0 && previousFrameTouchCount != 0 && draggingParty != 1){//party: drop the touch after tapping party to select a hero but not after dragging party
			draggingParty = -1;
			ray = cameraLens.ScreenPointToRay (TouchPosition);
			if(Physics.Raycast (ray, out hit, 15f, cycleMask)){//if(hit party arrows)
				if(hit.transform.name == "CycleRight"){
					highlightedHero += 1;
					if(highlightedHero >= DB.heroes.heroes.Length){highlightedHero = 0;}
					updateHeroDescription(highlightedHero);
					// When the snap point leaves the -2.3*N to 0 range, the snap point and the
					// slider both shift by the full span. Keeping the two aligned stops the strip
					// from sliding across its whole length.
					partySliderSnapPosition = new Vector3(partySliderSnapPosition.x-2.3f, partySliderSnapPosition.y, partySliderSnapPosition.z);
					if(partySliderSnapPosition.x>0f){//correct for wraparound too far to the right
						partySliderSnapPosition = new Vector3( partySliderSnapPosition.x-2.3f*heroSelectSprites.Length, partySliderSnapPosition.y, partySliderSnapPosition.z);
						partySlider.localPosition = new Vector3( partySlider.localPosition.x-2.3f*heroSelectSprites.Length, partySlider.localPosition.y, partySlider.localPosition.z);
					}else if(partySliderSnapPosition.x < -2.3*heroSelectSprites.Length){//wraparound too far to the left
						partySliderSnapPosition = new Vector3( partySliderSnapPosition.x+2.3f*heroSelectSprites.Length, partySliderSnapPosition.y, partySliderSnapPosition.z);
						partySlider.localPosition = new Vector3( partySlider.localPosition.x+2.3f*heroSelectSprites.Length, partySlider.localPosition.y, partySlider.localPosition.z);
					}
				}
				if(hit.transform.name == "CycleLeft"){
					highlightedHero -= 1;
					if(highlightedHero < 0){highlightedHero = DB.heroes.heroes.Length-1;}
					updateHeroDescription(highlightedHero);
					partySliderSnapPosition = new Vector3(partySliderSnapPosition.x+2.3f, partySliderSnapPosition.y, partySliderSnapPosition.z);
					if(partySliderSnapPosition.x>0f){//correct for wraparound too far to the right
						partySliderSnapPosition = new Vector3( partySliderSnapPosition.x-2.3f*heroSelectSprites.Length, partySliderSnapPosition.y, partySliderSnapPosition.z);
						partySlider.localPosition = new Vector3( partySlider.localPosition.x-2.3f*heroSelectSprites.Length, partySlider.localPosition.y, partySlider.localPosition.z);
					}else if(partySliderSnapPosition.x < -2.3*heroSelectSprites.Length){//wraparound too far to the left
						partySliderSnapPosition = new Vector3( partySliderSnapPosition.x+2.3f*heroSelectSprites.Length, partySliderSnapPosition.y, partySliderSnapPosition.z);
						partySlider.localPosition = new Vector3( partySlider.localPosition.x+2.3f*heroSelectSprites.Length, partySlider.localPosition.y, partySlider.localPosition.z);
					}
				}
			}
		}
		else if((deadenInput <= 0f || dragMode) && menuState != "main" && menuState != "partySelect" && TouchCount == 0 && previousFrameTouchCount != 0){// drop the touch
			if(!dragMode){//tap:
				ray = cameraLens.ScreenPointToRay (TouchPosition);
				// A tap on an item slot first clears the gear, bag, active and passive selections,
				// then sets only the one that was hit.
				if(Physics.Raycast (ray, out hit, 15f, itemMask)){//if(hit item)
					selectedGearSlot = -1;
					selectedBagSlot = -1;
					selectedActive = -1;
					selectedPassive = -1;
					if(menuState != "talents"){
						//BAG SELECT ITEM:
						for(int i = 0; i < inventoryIcons.Length; i++){
							if(hit.transform == inventoryIcons[i].transform){//tap item - expand slection glow around it and update description with item.
								PlaySound(0);
								itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
								itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
								updateDescription((int)DB.inventory[i].id, DB.inventory[i].rank, DB.inventory[i].returnPrice);
								selectedBagSlot = i;
								i = 999;
								// In enchant, picking a bag item recompiles the real stats, which
								// removes any gear preview still shown.
								if(menuState == "enchant"){
									cachedStats = DB.compileStats(DB.activeParty[selectedHeroSlot]);
									updateStats(cachedStats, false);//un-preview items
								}
							}
						}
						//GEAR SELECT ITEM:
						for(int i = 0; i < gearIcons.Length; i++){
							if(hit.transform == gearIcons[i].transform){//tap item - expand slection glow around it and update description with item.
								int heroNo = (int)DB.activeParty[selectedHeroSlot];
								PlaySound(0);
								itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
								itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
								updateDescription((int)DB.heroes.heroes[heroNo].equipment[i].id, DB.heroes.heroes[heroNo].equipment[i].rank, DB.heroes.heroes[heroNo].equipment[i].returnPrice);
								selectedGearSlot = i;
								// The enchant preview raises the rank by one, compiles stats, then
								// lowers the rank again before any other code reads it. Both
								// compileStats calls read the live DB values.
								if(menuState == "enchant" && DB.heroes.heroes[heroNo].equipment[i].id != itemID.empty){//preview in enchant mode
									cachedStats = DB.compileStats(DB.activeParty[selectedHeroSlot]);
									DB.heroes.heroes[heroNo].equipment[i].rank += 1;
									StatPack newStats = DB.compileStats(DB.activeParty[selectedHeroSlot]);
									DB.heroes.heroes[heroNo].equipment[i].rank -= 1;
									updateStats(newStats, true);
								}else if(menuState == "enchant" && DB.heroes.heroes[heroNo].equipment[i].id == itemID.empty){
									cachedStats = DB.compileStats(DB.activeParty[selectedHeroSlot]);
									updateStats(cachedStats, false);//un-preview items
								}
								i = 999;
							}
						}
						//MERCHANT SELECT ITEM:
						for(int i = 0; i < merchantIcons.Length; i++){
							if(hit.transform == merchantIcons[i].transform){//tap item - expand slection glow around it and update description with item.
								PlaySound(0);
								itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
								itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
								updateDescription((int)DB.merchant[i].id, DB.merchant[i].rank, DB.merchant[i].returnPrice);
								i = 999;
							}
						}
					}else if(menuState == "talents"){//talent mode
						//ACTIVE SELECT ITEM:
						for(int i = 0; i < activeSkillIcons.Length; i++){
							if(hit.transform == activeSkillIcons[i].transform){//tap item - expand slection glow around it and update description with item.
								PlaySound(0);
								itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
								itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
								updateSkillDescription(i, true);
								selectedActive = i;
								i = 999;
							}
						}
						//PASSIVE SELECT ITEM:
						for(int i = 0; i < talentIcons.Length; i++){
							if(hit.transform == talentIcons[i].transform){//tap item - expand slection glow around it and update description with item.
								PlaySound(0);
								itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
								itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
								updateSkillDescription(i, false);
								selectedPassive = i;
								i = 999;
							}
						}
					}
				}else if(menuState!="map" && menuState != "enchant" && draggingStats < 1 && Physics.Raycast (ray, out hit, 20f, statSelectMask)){//if(hit statsView)
					selectedGearSlot = -1;
					selectedBagSlot = -1;
					for(int i = 0; i < statSlots.Length; i++){
						if(hit.transform == statSlots[i].myTransform && statSlots[i].whichStat!=-1){
							PlaySound(0);
							itemSelectGlow.position = new Vector3(-100f, 0f, 0f);
							statSelectGlow.parent = hit.transform;
							statSelectGlow.localScale = new Vector3(1f,1f,1f);
							statSelectGlow.localPosition = new Vector3(0f, 0f, -0.045f);
							for(int j = 0; j < statSlots.Length; j++){//set both underglows inactive:
								statSlots[j].underGlowActive = false;
							}
							statSlots[i].underGlowActive = true;
							statSlots[i].underGlow.sprite = underGlowSprites[0];
							updateStatDescription(statSlots[i].whichStat);
							i = statSlots.Length;
						}
					}
				}
				// Clearing the grabbed indices after a tap stops a later press from reusing a
				// stale slot.
				grabbedGear = -1;
				grabbedInv = -1;
				grabbedShop = -1;
			}else if(dragMode){//drop item
				// The drop reuses the ray from the last held frame. A bag item with a returnPrice
				// of 0 or more refunds that price and clears the buyback on the merchant slot.
				// Otherwise calculatePrice in sell mode is paid and stored as the merchant slot's
				// returnPrice. Example: selling for 40 adds 40 gold, and buying the item back
				// costs 40 and clears its returnPrice.
				if(grabbedInv > -1 && Physics.Raycast (ray, out hit, 10f, merchantMask)){//if(hit merchant)
					int returnValue = calculatePrice((int)grabbedItemID, grabbedItemRank, true);
					if(grabbedItemReturnPrice > -1) returnValue = grabbedItemReturnPrice;
					int freeSlot = -1;
					for(int i = 0; i < DB.merchant.Length; i++){
						if(DB.merchant[i].id == itemID.empty){
							freeSlot = i;
							i = 999;
						}
					}
					if(freeSlot != -1){
						DB.merchant[freeSlot].id = grabbedItemID;
						DB.merchant[freeSlot].rank = grabbedItemRank;
						if(grabbedItemReturnPrice > -1){
							DB.merchant[freeSlot].returnPrice = -1;
						}else{
							DB.merchant[freeSlot].returnPrice = returnValue;
						}
					}
					PlaySound(3);
					DB.gold += returnValue;
					updateDescription((int)itemID.empty, 0, -1);
				}else if(Physics.Raycast (ray, out hit, 10f, itemMask)){//if(hit item)
					selectedGearSlot = -1;
					selectedBagSlot = -1;
					int heroNo = -1;
					// heroNo stays -1 when no hero is selected. The gear branches below index
					// heroes with it.
					if(selectedHeroSlot > -1){heroNo = (int)DB.activeParty[selectedHeroSlot];}
					// The branches below read destinationInv and destinationGear as they stand
					// after validDestination. The source slot was emptied when the item was
					// lifted, so writing the destination's old contents into the source is a swap,
					// or a plain move when the destination was empty.
					if(validDestination(hit.transform)){//in a valid destination:
						if(destinationInv != -1 && grabbedInv != -1){//inventory to inventory:
							DB.inventory[grabbedInv].id = DB.inventory[destinationInv].id;
							DB.inventory[grabbedInv].rank = DB.inventory[destinationInv].rank;
							DB.inventory[grabbedInv].returnPrice = DB.inventory[destinationInv].returnPrice;
							DB.inventory[destinationInv].id = grabbedItemID;
							DB.inventory[destinationInv].rank = grabbedItemRank;
							DB.inventory[destinationInv].returnPrice = grabbedItemReturnPrice;
							itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
							itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
							PlaySound(2);
							selectedBagSlot = destinationInv;
						}else if(destinationGear != -1 && grabbedInv != -1){//bag to slot:
							DB.inventory[grabbedInv].id = DB.heroes.heroes[heroNo].equipment[destinationGear].id;
							DB.inventory[grabbedInv].rank = DB.heroes.heroes[heroNo].equipment[destinationGear].rank;
							DB.inventory[grabbedInv].returnPrice= DB.heroes.heroes[heroNo].equipment[destinationGear].returnPrice;
							DB.heroes.heroes[heroNo].equipment[destinationGear].id = grabbedItemID;
							DB.heroes.heroes[heroNo].equipment[destinationGear].rank = grabbedItemRank;
							DB.heroes.heroes[heroNo].equipment[destinationGear].returnPrice = grabbedItemReturnPrice;
							itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
							itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
							// A bag-to-gear drop clears every conArrows entry and the matching
							// portraitGreyout entries. portraitGreyout may be shorter, so it is
							// bounds-checked.
							for(int i = 0; i < conArrows.Length; i++){conArrows[i].enabled = false; if(i<portraitGreyout.Length)portraitGreyout[i].enabled = false;}
							PlaySound(1);//other validations:  reverse references for swapping weapon sprites
							// Gear slot 0 is the only one that triggers updateSpriteWeapon, both
							// when equipping and when unequipping.
							if(destinationGear==0){updateSpriteWeapon(heroNo);}
							selectedGearSlot = destinationGear;
							updateStats(DB.compileStats(DB.activeParty[selectedHeroSlot]), false);
						}else if(grabbedGear != -1 && destinationInv != -1){
							DB.heroes.heroes[heroNo].equipment[grabbedGear].id = DB.inventory[destinationInv].id;
							DB.heroes.heroes[heroNo].equipment[grabbedGear].rank = DB.inventory[destinationInv].rank;
							DB.heroes.heroes[heroNo].equipment[grabbedGear].returnPrice = DB.inventory[destinationInv].returnPrice;
							DB.inventory[destinationInv].id = grabbedItemID;
							DB.inventory[destinationInv].rank = grabbedItemRank;
							DB.inventory[destinationInv].returnPrice = grabbedItemReturnPrice;
							itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
							itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
							PlaySound(1);
							//other validations:  reverse references for swapping weapon sprites
							if(grabbedGear==0){updateSpriteWeapon(heroNo);}
							selectedBagSlot = destinationInv;
							updateStats(DB.compileStats(DB.activeParty[selectedHeroSlot]), false);
							grabbedGear = -1;
							// The description shows the moved item with returnPrice -1, whatever
							// price it carries.
							updateDescription((int)grabbedItemID, grabbedItemRank, -1);
						}else if(grabbedGear != -1 && destinationGear != -1){
							DB.heroes.heroes[heroNo].equipment[grabbedGear].id = DB.heroes.heroes[heroNo].equipment[destinationGear].id;
							DB.heroes.heroes[heroNo].equipment[grabbedGear].rank = DB.heroes.heroes[heroNo].equipment[destinationGear].rank;
							DB.heroes.heroes[heroNo].equipment[grabbedGear].returnPrice = DB.heroes.heroes[heroNo].equipment[destinationGear].returnPrice;
							DB.heroes.heroes[heroNo].equipment[destinationGear].id = grabbedItemID;
							DB.heroes.heroes[heroNo].equipment[destinationGear].rank = grabbedItemRank;
							DB.heroes.heroes[heroNo].equipment[destinationGear].returnPrice = grabbedItemReturnPrice;
							selectedGearSlot = destinationGear;
							itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
							itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
							PlaySound(1);
						}else if(grabbedShop != -1 && destinationInv != -1){//buy from merchant:
							// A legendaryBox rolls generateLegendaryItem until the result is not
							// empty. It puts that item in the bag at rank 0 with no buyback price
							// and charges gold, crystals and skill points.
							if(grabbedItemID == itemID.legendaryBox){
								PlaySound(3);
								PlaySound(4);
								upgradeParticleTran.position = inventoryIcons[destinationInv].transform.position + new Vector3(0f, 0f, -1f);upgradeParticle.Play();
								itemID newid = itemID.empty;
								while(newid == itemID.empty){
									newid = DB.generateLegendaryItem();
								}
								DB.inventory[destinationInv].id = newid;
								DB.inventory[destinationInv].rank = 0;
								DB.inventory[destinationInv].returnPrice = -1;
								DB.gold -= DB.items.legendaryGoldPrice;
								DB.crystals -= DB.items.legendaryCrystalPrice;
								DB.skillPoints -= DB.items.legendarySkillPrice;
								updateDescription((int)newid, 0, -1);
								priceDisplay.show = false; legendaryPriceDisplay.show = false;
							}else{
								// A normal purchase costs the item's returnPrice when it has one,
								// which clears it; otherwise it costs calculatePrice in buy mode
								// and stores that as the bag slot's returnPrice for resale.
								int cost = calculatePrice((int)grabbedItemID, grabbedItemRank, false);
								if(grabbedItemReturnPrice > -1){
									cost = grabbedItemReturnPrice;
									DB.inventory[destinationInv].returnPrice = -1;
								}else{
									DB.inventory[destinationInv].returnPrice = cost;
								}
								DB.inventory[destinationInv].id = grabbedItemID;
								DB.inventory[destinationInv].rank = grabbedItemRank;
								DB.gold -= cost;
								PlaySound(3);
							}
							itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
							itemSelectGlow.position = hit.transform.position + new Vector3(0f,0f,-0.3f);
						}
					}else{//put back in origin:
						// An invalid slot puts the item back in its origin slot with the original
						// rank and returnPrice, so nothing is lost.
						PlaySound(2);
						if(grabbedInv != -1){//invalid put back in inventory:
							DB.inventory[grabbedInv].id = grabbedItemID;
							DB.inventory[grabbedInv].rank = grabbedItemRank;
							DB.inventory[grabbedInv].returnPrice = grabbedItemReturnPrice;
							itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
							itemSelectGlow.position = inventoryIcons[grabbedInv].transform.position + new Vector3(0f,0f,-0.3f);
							selectedBagSlot = grabbedInv;
						}else if(grabbedGear != -1){//invalid put back on gear:
							DB.heroes.heroes[heroNo].equipment[grabbedGear].id = grabbedItemID;
							DB.heroes.heroes[heroNo].equipment[grabbedGear].rank = grabbedItemRank;
							DB.heroes.heroes[heroNo].equipment[grabbedGear].returnPrice = grabbedItemReturnPrice;
							itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
							itemSelectGlow.position = gearIcons[grabbedGear].transform.position + new Vector3(0f,0f,-0.3f);
							selectedGearSlot = grabbedGear;
						}else if(grabbedShop != -1){//invalid put back in shop:
							DB.merchant[grabbedShop].id = grabbedItemID;
							DB.merchant[grabbedShop].rank = grabbedItemRank;
							DB.merchant[grabbedShop].returnPrice = grabbedItemReturnPrice;
							itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
							itemSelectGlow.position = merchantIcons[grabbedShop].transform.position + new Vector3(0f,0f,-0.3f);
						}
					}
				}else{//drop item in empty area
					// Dropping outside any slot also puts the item back in its origin. The cleanup
					// after these branches ends dragMode and resets the arrows, lights, icon and
					// views.
					selectedGearSlot = -1;
					selectedBagSlot = -1;
					PlaySound(2);
					if(grabbedInv!=-1){//return to inventory
						DB.inventory[grabbedInv].id = grabbedItemID;
						DB.inventory[grabbedInv].rank = grabbedItemRank;
						DB.inventory[grabbedInv].returnPrice = grabbedItemReturnPrice;
						itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
						itemSelectGlow.position = inventoryIcons[grabbedInv].transform.position + new Vector3(0f,0f,-0.3f);
						selectedBagSlot = grabbedInv;
					}else if(grabbedGear!=-1){//return to gear
						int heroNo = (int)DB.activeParty[selectedHeroSlot];
						DB.heroes.heroes[heroNo].equipment[grabbedGear].id = grabbedItemID;
						DB.heroes.heroes[heroNo].equipment[grabbedGear].rank = grabbedItemRank;
						DB.heroes.heroes[heroNo].equipment[grabbedGear].returnPrice = grabbedItemReturnPrice;
						itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
						itemSelectGlow.position = gearIcons[grabbedGear].transform.position + new Vector3(0f,0f,-0.3f);
						selectedGearSlot = grabbedGear;
					}else if(grabbedShop!=-1){//return to merchant
						DB.merchant[grabbedShop].id = grabbedItemID;
						DB.merchant[grabbedShop].rank = grabbedItemRank;
						DB.merchant[grabbedShop].returnPrice = grabbedItemReturnPrice;
						itemSelectGlow.localScale = new Vector3(1.4f, 1.4f, 1.4f);
						itemSelectGlow.position = merchantIcons[grabbedShop].transform.position + new Vector3(0f,0f,-0.3f);
					}
				}dragMode = false;grabbedGear = -1;grabbedInv = -1;grabbedShop = -1;for(int i = 1; i < 5; i++){chaserLightsRend[i].enabled = false;}for(int i = 0; i < 4; i++){arrowRends[i].enabled = false;}draggedIcon.position = new Vector3(-100f, 0f, 0f);updateInventory();if(menuState == "equip" || menuState == "enchant"){updateGear();}if(menuState == "shop"){updateMerchant();merchantArrows[0].enabled = false; merchantArrows[1].enabled = false;}
			}
			// Setting -1 lets the next press arm a new stats drag. It runs after both taps and
			// drops.
			draggingStats = -1;//prepare to allow another stat dragger;
		}
		//keyboard:
		if(keyboard!=null && keyboard.done){
			if(keyboard.wasCanceled || keyboard.text==string.Empty){
				UISliders[26].show = false;
				DB.multiplayer = false;
                PhotonNetwork.Disconnect();
				multiButtonOff = false;
				multiButton.sprite = multiButtons[0];
			}else{
				DB.roomName = keyboard.text;
				noticeText.text = "加入中...";
				RoomOptions roomOptions = new RoomOptions();
				// A room that is not visible is not listed in the lobby, so players can only join
				// it by its exact name; it holds at most 4 players.
				roomOptions.IsVisible = false;
				roomOptions.MaxPlayers = 4;
				PhotonNetwork.JoinOrCreateRoom(DB.roomName, roomOptions, PhotonNetwork.lobby);
			}keyboard = null;
		}
	}
}
