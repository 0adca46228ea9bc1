/*
 * Runs the main menu's per-frame visuals and its Android back-key handling for the partial
 * MainMenu class. UIAnimation advances timers, fades and lerps by Time.deltaTime, so each call
 * moves the menu forward by one frame. It also recomputes the host's readiness and party-size
 * flags from the party displays, and shows or hides UISliders entries based on Photon room state
 * and menuState. AndroidInput responds to Escape in one of three ways: it returns from a sub-menu
 * to "main" and sends this player's party frame to the others by RPC, it leaves the map, or it
 * starts a fade back to the title and disconnects. Both methods read and write the same menu
 * fields, chiefly menuState and the UISliders show flags.
 */
using UnityEngine;

public partial class MainMenu : Photon.MonoBehaviour {
    
    /// <summary>
    /// Makes one frame's worth of menu changes. Every fade, roll and slide below is scaled by
    /// Time.deltaTime, so results depend on frame time and not on frame count.
    /// </summary>
    void UIAnimation() {
        
        //-CHECK IF IM MASTER AND SHOW THE ERROR MSG IF NECESSARY-
        
        if (PhotonNetwork.isMasterClient) {
            
            // A host alone in the room is treated as ready with a valid party size, because there
            // are no other displays to check.
            if (PhotonNetwork.playerList.Length <= 1) {//if im master, and nobody else is in this room,
                
                allPlayersReady = true;
                partySizeAppropriate = true;
                
            } else {
                
                // Counts every enabled portrait across the displays. Display 0 is counted in a
                // separate loop below, and the other displays count only while their slider is
                // shown.
                int totalCharacters = 0;
                
                allPlayersReady = true;//i am optimistic to start, but if somebody isnt ready or is missing, this will go to false.
                
                partySizeAppropriate = true;
                
                // Starts at 1 because display 0 holds this player's own party, which AndroidInput
                // fills through updatePortraits(0, ...). Display p uses UISliders[27 + p], so
                // displays 1 to 3 map to sliders 28 to 30. Those sliders are shown by room player
                // count further down, so a hidden display neither blocks readiness nor adds
                // characters.
                for (int p=1; p<partyDisplays.Length; p++) {
                    if (partyDisplays[p].readyMark.sprite == readySprites[2] && UISliders[27 + p].show) {//"Ready"
                        allPlayersReady = false;
                    }
                    // Each enabled portrait counts as one character.
                    for (int p2=0; p2<partyDisplays[p].portraits.Length; p2++) {
                        if (partyDisplays[p].portraits[p2].enabled && UISliders[27 + p].show) {
                            totalCharacters++;
                        }
                    }
                    
                }
                
                // Display 0 is counted with no slider check, so the local party always adds to the
                // total.
                for (int p=0; p<partyDisplays[0].portraits.Length; p++) {
                    if (partyDisplays[0].portraits[p].enabled) {
                        totalCharacters++;
                    }
                }
                
                // For example, 2 enabled portraits on display 0 plus 3 on a shown display 1 give
                // 5, which is above 4, so partySizeAppropriate becomes false.
                if (totalCharacters > 4) {
                    partySizeAppropriate = false;
                }
                
            }
            
        }
        
        // showError counts down in seconds. The background fades out over the last 0.8 seconds,
        // capped at alpha 0.8, and the text fades out over the last second, capped at 1. At
        // showError 0.9, the background alpha is 0.8 and the text alpha is 0.9. At 0.5, both are
        // 0.5.
        if (showError > 0) {
            showError -= Time.deltaTime;
            // The disable happens on the frame the countdown crosses zero. After that, the outer
            // check skips this whole block.
            if (showError <= 0 && errorBackground.enabled) {
                errorBackground.enabled = false;
            } else if (showError > 0 && showError <= 0.8f) {
                errorBackground.color = new Color(1f,1f,1f,showError);
                if (!errorBackground.enabled) {
                    errorBackground.enabled = true;
                }
            } else if (showError > 0.8f) {
                errorBackground.color = new Color(1f,1f,1f,0.8f);
                if (!errorBackground.enabled) {
                    errorBackground.enabled = true;
                }
            }
            
            // Visibility is toggled through errorTextRenderer, while alpha is set on errorText,
            // keeping its current RGB.
            if (showError <= 0 && errorTextRenderer.enabled) {
                errorTextRenderer.enabled = false;
            } else if (showError > 0 && showError <= 1) {
                errorText.color = new Color(errorText.color.r, errorText.color.g, errorText.color.b, showError);
                if (!errorTextRenderer.enabled) {
                    errorTextRenderer.enabled = true;
                }
            } else if (showError > 1) {
                errorText.color = new Color(errorText.color.r, errorText.color.g, errorText.color.b, 1);
                if (!errorTextRenderer.enabled) {
                    errorTextRenderer.enabled = true;
                }
            }
        }
        
        //-CHECK TO SEE IF START GAME BUTTON SHOULD SHOW OR NOT-
        if (menuState == "main" && PhotonNetwork.connected && PhotonNetwork.inRoom) {
            // This is refreshed only while in "main", connected and in a room. Elsewhere slider 2
            // keeps whatever value it was last given.
            if (PhotonNetwork.isMasterClient) {
                UISliders[2].show = true;
            } else {
                UISliders[2].show = false;
            }
        }
        
        // Sliders 28, 29 and 30 open at 2, 3 and 4 players. With 3 players, 28 and 29 show and 30
        // hides, which also limits which displays the readiness check above looks at.
        if (PhotonNetwork.room != null) {
            if (PhotonNetwork.room.PlayerCount >= 2) {
                UISliders[28].show = true;
            } else {
                UISliders[28].show = false;
            }
            if (PhotonNetwork.room.PlayerCount >= 3) {
                UISliders[29].show = true;
            } else {
                UISliders[29].show = false;
            }
            
            if (PhotonNetwork.room.PlayerCount >= 4) {
                UISliders[30].show = true;
            } else {
                UISliders[30].show = false;
            }
        }
        
        //-PARTY PORTRAIT SLIDING-
        if (draggingParty == -1) {
            // While no party drag is active (draggingParty is -1), the slider moves a deltaTime*12
            // share of the remaining gap each frame, easing toward partySliderSnapPosition without
            // overshooting at normal frame rates.
            partySlider.localPosition = Vector3.Lerp(partySlider.localPosition, partySliderSnapPosition, Time.deltaTime * 12);
        }
        
        if (menuState == "partySelect") {
            // Wraps the hero sprites as a carousel. A sprite past world x 6 or below -6 moves by
            // 2.3 times the sprite count in local x. With 5 sprites, that jump is 11.5.
            for (int p=0; p<heroSelectSprites.Length; p++) {
                if (heroSelectSprites[p].position.x > 6) {
                    heroSelectSprites[p].localPosition = new Vector3(heroSelectSprites[p].localPosition.x - 2.3f*heroSelectSprites.Length, heroSelectSprites[p].localPosition.y, heroSelectSprites[p].localPosition.z);
                } else if (heroSelectSprites[p].position.x < -6) {
                    heroSelectSprites[p].localPosition = new Vector3(heroSelectSprites[p].localPosition.x + 2.3f*heroSelectSprites.Length, heroSelectSprites[p].localPosition.y, heroSelectSprites[p].localPosition.z);
                }
            }
        }
        
        //-FLASH LIGHTS-
        
        if (learnActiveFlash.color.a > 0) {
            // These flashes lose 5 alpha per second, so a flash from alpha 1 ends in about 0.2
            // seconds. The last step can dip below zero, after which the check stops further
            // changes.
            learnActiveFlash.color = new Color(1, 1, 1, learnActiveFlash.color.a - Time.deltaTime*5.0f);
        }
        
        if (learnTalentFlash.color.a > 0) {
            learnTalentFlash.color = new Color(1, 1, 1, learnTalentFlash.color.a - Time.deltaTime*5.0f);
        }
        
        if (unlearnTalentFlash.color.a > 0) {
            unlearnTalentFlash.color = new Color(1, 1, 1, unlearnTalentFlash.color.a - Time.deltaTime*5.0f);
        }
        
        float al=0;
        
        // Main button flashers fade at 3 alpha per second and keep their own RGB. AndroidInput
        // starts one by setting mainButtonFlashers[2] to alpha 1, which then fades in about a
        // third of a second.
        for (int p=0; p<mainButtonFlashers.Length; p++) {
            if (mainButtonFlashers[p].color.a > 0) {
                al = mainButtonFlashers[p].color.a;
                al -= Time.deltaTime * 3;
                mainButtonFlashers[p].color = new Color(mainButtonFlashers[p].color.r, mainButtonFlashers[p].color.g, mainButtonFlashers[p].color.b, al);
            }
        }
        
        //-SCROLL CHASER LIGHTS-
        
        al = chaserLightsRend[0].material.mainTextureOffset.y;
        al += Time.deltaTime;
        if (al > 1) {
            al -= 1.0f;
        }
        for (int p=0; p<chaserLightsRend.Length; p++) {
            chaserLightsRend[p].material.mainTextureOffset = new Vector2(0, al);
        }
        // The scale eases back to a fixed uniform value each frame, so any scale set elsewhere
        // decays back to it.
        chaserLights.localScale = Vector3.Lerp(chaserLights.localScale, new Vector3(0.2433033f, 0.2433033f, 0.2433033f), Time.deltaTime*18);
        
        //-SELECTION GLOW-
        
        itemSelectGlow.localScale = Vector3.Lerp(itemSelectGlow.localScale, new Vector3(1, 1, 1), Time.deltaTime*15);
        statSelectGlow.localScale = Vector3.Lerp(statSelectGlow.localScale, new Vector3(0.8f, 0.8f, 0.8f), Time.deltaTime*13);
        
        //-SLIDE STAT SELECTOR-
        
        if (draggingStats == -1) {
            // Snaps the panel to multiples of 0.51 when released. For example, y 1.3 times
            // 1.96078431 is about 2.55, which rounds to 3 and gives 1.53. The result is clamped
            // between 0 and (totalStatsShown - 10) * 0.51, so 14 stats allow at most 2.04. With 10
            // or fewer stats the panel stays at 0.
            float snappedY = statSlider.localPosition.y * 1.96078431f;//divide by 0.51
            snappedY = Mathf.Round(snappedY);
            snappedY *= 0.51f;
            if (snappedY < 0 || totalStatsShown <= 10) {
                snappedY = 0;
            } else if (snappedY > (totalStatsShown-10)*0.51f) {
                snappedY = (totalStatsShown-10)*0.51f;
            }
            statSlider.localPosition = Vector3.Lerp(statSlider.localPosition, new Vector3(statSlider.localPosition.x, snappedY, statSlider.localPosition.z), Time.deltaTime * 12);
        }
        
        //-IF A STAT SLOT IS OUT OF THE BOUNDS OF THE PANEL, HIDE IT!
        for (int p=0; p<statSlots.Length; p++) {
            if (statSlots[p].active) {
                if (statSlots[p].myTransform.position.y > statPanelTop.position.y || statSlots[p].myTransform.position.y < statPanelBottom.position.y) {
                    statSlots[p].myIcon.enabled = false;
                    statSlots[p].myLine.enabled = false;
                    statSlots[p].myTextRend.enabled = false;
                    statSlots[p].underGlow.enabled = false;
                } else {
                    statSlots[p].myIcon.enabled = true;
                    statSlots[p].myLine.enabled = true;
                    statSlots[p].myTextRend.enabled = true;
                    if (statSlots[p].underGlowActive) {
                        statSlots[p].underGlow.enabled = true;
                    } else {
                        statSlots[p].underGlow.enabled = false;
                    }
                }
            }
        }
        
        //-IF STAT SELECT GLOW IS OUT OF THE BOUNDS OF THE PANEL, HIDE IT!
        if (statSelectGlow.position.y > statPanelTop.position.y || statSelectGlow.position.y < statPanelBottom.position.y) {
            statSelectGlowRend.enabled = false;
        } else {
            statSelectGlowRend.enabled = true;
        }
        
        //-UPDATE CURRENCY READOUTS-
        
        //Gold
        if (displayedGold > DB.gold) {
            if (Mathf.Abs(DB.gold - displayedGold) > 150) {
                displayedGold -= Time.deltaTime * 800;
            } else {
                displayedGold -= Time.deltaTime * 150;
            }
            if (displayedGold < DB.gold) {
                displayedGold = DB.gold;
            }
            goldReadout.text = ((int)displayedGold).ToString();
            goldReadout2.text = goldReadout.text;
            currencyReadouts[0].text = goldReadout.text;
        } else if (displayedGold < DB.gold) {
            if (Mathf.Abs(DB.gold - displayedGold) > 150) {
                displayedGold += Time.deltaTime * 800;
            } else {
                displayedGold += Time.deltaTime * 150;
            }
            if (displayedGold > DB.gold) {
                displayedGold = DB.gold;
            }
            goldReadout.text = ((int)displayedGold).ToString();
            goldReadout2.text = goldReadout.text;
            currencyReadouts[0].text = goldReadout.text;
        }
        
        //Crystals
        if (displayedCrystals > DB.crystals) {
            if (Mathf.Abs(DB.crystals - displayedCrystals) > 150) {
                displayedCrystals -= Time.deltaTime * 800;
            } else {
                displayedCrystals -= Time.deltaTime * 150;
            }
            if (displayedCrystals < DB.crystals) {
                displayedCrystals = DB.crystals;
            }
            crystalReadout.text = ((int)displayedCrystals).ToString();
            currencyReadouts[1].text = crystalReadout.text;
        } else if (displayedCrystals < DB.crystals) {
            if (Mathf.Abs(DB.crystals - displayedCrystals) > 150) {
                displayedCrystals += Time.deltaTime * 800;
            } else {
                displayedCrystals += Time.deltaTime * 150;
            }
            if (displayedCrystals > DB.crystals) {
                displayedCrystals = DB.crystals;
            }
            crystalReadout.text = ((int)displayedCrystals).ToString();
            currencyReadouts[1].text = crystalReadout.text;
        }
        
        //Skill Points
        if (displayedSkills > DB.skillPoints) {
            if (Mathf.Abs(DB.skillPoints - displayedSkills) > 50) {
                displayedSkills -= Time.deltaTime * 500;
            } else {
                displayedSkills -= Time.deltaTime * 40;
            }
            if (displayedSkills < DB.skillPoints) {
                displayedSkills = DB.skillPoints;
            }
            skillReadout.text = ((int)displayedSkills).ToString();
            currencyReadouts[2].text = skillReadout.text;
        } else if (displayedSkills < DB.skillPoints) {
            if (Mathf.Abs(DB.skillPoints - displayedSkills) > 50) {
                displayedSkills += Time.deltaTime * 500;
            } else {
                displayedSkills += Time.deltaTime * 40;
            }
            if (displayedSkills > DB.skillPoints) {
                displayedSkills = DB.skillPoints;
            }
            skillReadout.text = ((int)displayedSkills).ToString();
            currencyReadouts[2].text = skillReadout.text;
        }
        
        //-UPGRADE BUTTON FLASH
        
        if (upgradeButtonFlash.color.a > 0) {
            // Fades at the same 5 alpha per second as the learn flashes.
            upgradeButtonFlash.color = new Color(1, 1, 1, upgradeButtonFlash.color.a - Time.deltaTime*5.0f);
        }
        
        //-TALENT MENU BUTTON MANAGEMENT-
        if (menuState == "talents") {
            // The hero index comes from the active party slot, so selectedHeroSlot must be a valid
            // slot while in "talents". Below 2 talent points, slider 16 switches to its show2
            // state and slider 17 hides. Otherwise the reverse applies.
            int heroNo = (int)DB.activeParty[selectedHeroSlot];
            if (DB.heroes.heroes[heroNo].talentPoints < 2) {
                UISliders[16].show2 = true;
                UISliders[17].show = false;
            } else {
                UISliders[16].show2 = false;
                UISliders[17].show = true;
            }
        }
        
        //-MAP UI CONTROL-
        
        if (menuState == "map") {
            //find a quest thats close to the center.
            Vector3 ourPosition = new Vector3(0, 0, 4.454f);
            // While squelchMapLockon is set, closestPin keeps its previous value. Otherwise it
            // becomes the nearest pin with a zone other than -1 within 2.3 of the fixed centre
            // point, or null if there is none.
            if (!squelchMapLockon) {
                closestPin = null;
                for (int p=0; p<questPins.Length; p++) {
                    if (questPins[p].zone != -1 && Vector3.Distance(questPins[p].myTransform.position, ourPosition) <= 2.3f) {
                        if (closestPin == null) {
                            closestPin = questPins[p];
                            
                        } else if (closestPin != null && Vector3.Distance(closestPin.myTransform.position, ourPosition) > Vector3.Distance(questPins[p].myTransform.position, ourPosition)) {
                            closestPin = questPins[p];
                            
                        }
                    }
                }
            }
            
            
            //we found one close enough, lerp the map towards it.
            if (draggingMap == 0 && closestPin != null) {
                // Only while draggingMap is 0. The target shifts the map by the pin's negated x
                // and y, pulling the pin toward x=0, y=0. The z value is left alone.
                Vector3 target = mapSlider.position + new Vector3(-closestPin.myTransform.position.x, -closestPin.myTransform.position.y, 0);
                mapSlider.position = Vector3.Lerp(mapSlider.position, target, 10*Time.deltaTime);
            }
            
            //if we found one close enough, open it and show UI.
            if (closestPin != null && Vector3.Distance(closestPin.myTransform.position, ourPosition) < 1.75f) {
                // Pins open only inside 1.75, which is tighter than the 2.3 lock-on radius. A pin
                // between the two radii still pulls the map but stays closed. The plaque text is
                // filled once, when the pin first opens.
                if (!closestPin.isOpen) {
                    PlaySound(0);
                    closestPin.open();
                    levelPlaqueText.text = "等级 " + DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].level.ToString();
                    // Places the plaque edge 0.11 past the right side of the text bounds, so the
                    // plaque fits the text width. The arena branch replaces this text and repeats
                    // the placement.
                    levelPlaqueEdge.position = new Vector3(levelPlaqueTextBounds.bounds.max.x+0.11f, levelPlaqueEdge.position.y, levelPlaqueEdge.position.z);
                    
                    if (closestPin.boss) {
                        rewardPlaqueText.text = DB.zones.zones[closestPin.zone].bossName;
                        rewardPlaqueTextTop.text = "Boss";
                    } else if (closestPin.arena) {
                        levelPlaqueText.text = "阿里纳";
                        levelPlaqueEdge.position = new Vector3(levelPlaqueTextBounds.bounds.max.x+0.11f, levelPlaqueEdge.position.y, levelPlaqueEdge.position.z);
                        rewardPlaqueTextTop.text = "生存模式";
                        rewardPlaqueText.text = "记录: 波数 " + DB.arenaRecord.ToString();
                    } else {
                        rewardPlaqueTextTop.text = "奖励";
                        // The reward text is chosen by the quest's questReward value. The item
                        // case uses a fixed string and does not show rewardAmount.
                        if (DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].reward == questReward.gold) {
                            rewardPlaqueText.text = DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].rewardAmount.ToString() + " 金币";
                        } else if (DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].reward == questReward.crystals) {
                            if (DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].rewardAmount == 1) {
                                rewardPlaqueText.text = DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].rewardAmount.ToString() + " 水晶";
                            } else {
                                rewardPlaqueText.text = DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].rewardAmount.ToString() + " 水晶";
                            }
                        } else if (DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].reward == questReward.skillpoints) {
                            if (DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].rewardAmount == 1) {
                                rewardPlaqueText.text = DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].rewardAmount.ToString() + " 技能点";
                            } else {
                                rewardPlaqueText.text = DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].rewardAmount.ToString() + " 技能点";
                            }
                        } else if (DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].reward == questReward.xp) {
                            rewardPlaqueText.text = DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].rewardAmount.ToString() + " 奖励经验";
                        } else if (DB.zones.zones[closestPin.zone].generatedQuests[closestPin.quest].reward == questReward.item) {
                            rewardPlaqueText.text = "随机队伍";
                        }
                    }
                    
                    // Set after the reward text so that it uses the final text bounds.
                    rewardPlaqueEdge.position = new Vector3(rewardPlaqueTextBounds.bounds.max.x+0.11f, rewardPlaqueEdge.position.y, rewardPlaqueEdge.position.z);
                    
                }
                
                // Keeps the plaque on the pin every frame while the map lerps.
                plaqueRoot.position = closestPin.myTransform.position;
                
            } else if (plaqueRoot.position != new Vector3(0, -100, 0)) {//if nothing is open, close it!
                // Parks the plaque at y -100 when no pin is open. The comparison stops it from
                // being reassigned every frame.
                plaqueRoot.position = new Vector3(0, -100, 0);
            }
            
            //close the quest pins that arent selected but are open.
            for (int p=0; p<questPins.Length; p++) {
                // Uses the same 1.75 distance as opening, so a pin closes as soon as it drifts out
                // or another pin becomes the closest.
                if (questPins[p].isOpen) {
                    if (closestPin != questPins[p] || (closestPin == questPins[p] && Vector3.Distance(closestPin.myTransform.position, ourPosition) >= 1.75f)) {
                        questPins[p].close();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Unity reports the Android back button as KeyCode.Escape, and GetKeyDown fires once per
    /// press.
    /// </summary>
    void AndroidInput() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            
            //back from various menu states.
            if (menuState == "partySelect" || menuState == "equip" || menuState == "enchant" || menuState == "talents" || menuState == "shop") {
                // Marks this player ready and sends the party frame to the other players. Because
                // PhotonTargets.Others excludes the sender, updatePortraits then refreshes display
                // 0 locally with the same values.
                ready = true;
                photonView.RPC("sendPartyFrame",PhotonTargets.Others, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
                updatePortraits(0,(int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
                
                // Advances tutorial step 106 to 107 only if a dialog exists. It also points the
                // finger at slider 2 and sets squelchTutorialInput.
                if (DB.tutorialProgress == 106 && tutorialDialog != null) {
                    tutorialDialog.changeString(DB.tutorialStrings[20]);
                    tutorialDialog.show = true;
                    menuMode = -1;
                    DB.tutorialProgress = 107;
                    tutorialFinger.activate(UISliders[2].myTransform, UISliders[2].myTransform, new Vector3(0,0,0), new Vector3(0,0,0));
                    squelchTutorialInput = true;
                }
                
                // Clears the selection by moving the glow to x -100, setting the description to
                // the empty item, and deselecting the hero.
                itemSelectGlow.position = new Vector3(-100, 0, 0);
                updateDescription((int)itemID.empty, 0, -1);
                selectHero(-1);
                
                menuState = "main";
                PlaySound(0);
                // Triggers the flash that UIAnimation fades at 3 per second.
                mainButtonFlashers[2].color = new Color(1, 1, 1, 1);
                
                //show the main buttons.
                UISliders[0].show = true;
                UISliders[1].show = true;
                UISliders[2].show = true;
                UISliders[3].show = true;
                UISliders[11].show = true;
                UISliders[27].show = true;
                
                //hide everything else in the menu system.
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
                
                if (PhotonNetwork.connected && !PhotonNetwork.offlineMode) {
                    // Slider 26 returns only when online and not in offline mode.
                    UISliders[26].show = true;
                }
                
            } else if (menuState == "map") {
                // Leaving the map reopens the room and sends lockPartyChanges(false) to all
                // players, including this one, so party edits are unlocked everywhere.
                PhotonNetwork.room.IsOpen = true;
                menuState = "main";
                UISliders[0].show = true;
                UISliders[2].show = true;
                UISliders[3].show = true;
                UISliders[11].show = true;
                UISliders[27].show = true;
                
                UISliders[31].show = true;//refreshing button
                // Hides the map group at y -100 and closes any open pins, so the map starts with
                // none open next time.
                mapGroup.position = new Vector3(mapGroup.position.x, -100, mapGroup.position.z);
                for (int p=0; p<questPins.Length; p++) {
                    if (questPins[p].isOpen) {
                        questPins[p].close();
                    }
                }
                photonView.RPC("lockPartyChanges",PhotonTargets.All,false);
                if (PhotonNetwork.connected && !PhotonNetwork.offlineMode) {
                    UISliders[26].show = true;
                }
            } else {//back from the title.
                
                if (DB.tutorialProgress == 103) {
                    // Tutorial step 103 resets to 100 with its timer cleared.
                    DB.tutorialProgress = 100;
                    tutorialTimer = 0;
                }

                // Starts a fade back to "title" with a 1.1-second load timer, clears
                // DB.multiplayer, and disconnects from Photon.
                fade = true;
                menuMode = -1;
                levelToLoad = "title";
                levelLoadTimer = 1.1f;
                DB.multiplayer = false;
                PhotonNetwork.Disconnect();
            }
        }
    }
}
