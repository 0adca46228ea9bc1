/*
 * Fills the main menu's item description panel for one item id and rank. For the empty id it
 * clears the whole panel. Otherwise it sets the shop price or sell price, the enchant upgrade
 * price with a rank-coloured title, and, for each of four party slots, up/down comparison arrows
 * and a greyout. It then rebuilds the title, body text, detail line and stat icons, but only when
 * the id or rank differs from the pair saved in mostRecentDescription and
 * mostRecentDescriptionRank at the end of each call. Repeat calls for the same item therefore keep
 * the earlier text and icons. trinketDetailString supplies the detail line, built from base stats
 * plus the per-rank bonus.
 */
using UnityEngine;

public partial class MainMenu : Photon.MonoBehaviour
{
	/// <summary>
	/// returnPrice replaces the computed shop or sell price whenever it is above -1, so passing -1
	/// keeps calculatePrice's result. For example, returnPrice 40 shows 40, and returnPrice -1 with
	/// a computed 120 shows 120. itemRank feeds price, title suffix, colour tier and every ranked
	/// stat value.
	/// </summary>
	void updateDescription(int theItemID, int itemRank, int returnPrice)
	{
		// Every call starts by dropping any stat selection and moving the glow to x = -100, which
		// puts it out of place. Every slot's under-glow is turned off, whichever item is shown.
		statWasSelected = false;
		
		statSelectGlow.localPosition = new Vector3(-100f,0f,0f);
		for (int i = 0; i < statSlots.Length; i++) {
			statSlots[i].underGlowActive = false;
		}
		// conArrows holds two arrows per party slot, up at i*2 and down at i*2+1. portraitGreyout
		// holds one per slot, so the i < 4 guard limits it to the four party portraits. Both start
		// hidden, and only the comparison block further down can show them again.
		for (int i = 0; i < conArrows.Length; i++) {
			conArrows[i].enabled = false;
			if (i < 4) {
				portraitGreyout[i].enabled = false;
			}
		}

		// The empty id deselects both gear and bag slots and blanks every part of the panel. The
		// text skip check at the end still records this id, so the next real item always rebuilds
		// its text.
		if (theItemID == (int)itemID.empty) {
			selectedGearSlot = -1;
			selectedBagSlot = -1;

			// This is the same brown used for an unranked title, so an emptied panel matches a
			// rank 0 item.
			descriptionTitle.color = new Color(0.324f,0.261f,0.152f);
			priceDisplay.show = false;
			legendaryPriceDisplay.show = false;

			descriptionTitle.text = "";
			cooldownDisplay.text = "";
			heroClassDisplay.text = "";
			descriptionBody.text = "";
			descriptionBodyHead = 0;
			// descriptionBodyTarget is the full body text and descriptionBodyHead a position into
			// it. Emptying the target along with the field leaves nothing to fill.
			descriptionBodyTarget = "";
			
			enchantLevelText.text = "";
			
			trinketDetailsField.text = "";
			trinketDetailsTarget = "";
			
			for (int i = 0; i < descriptionIcons.Length; i++) {
				descriptionIcons[i].enabled = false;
			}

			upgradeTitle.text = "";
			upgradePrice.text = "";
			upgradeCrystal.enabled = false;
			upgradeButton.enabled = false;
			notEnoughCrystals.enabled = false;
			// Four fixed entries of UISliders, 18 to 21, are hidden with the rest of the upgrade
			// controls.
			UISliders[18].show = false;
			UISliders[19].show = false;
			UISliders[20].show = false;
			UISliders[21].show = false;
		}
		else {
			
			// The price box only appears in the "shop" state. Every other state hides both price
			// displays.
			if (menuState == "shop") {
				priceDisplay.show = true;
				legendaryPriceDisplay.show = false;

				// An item taken from the shop shows its buying price, with false as
				// calculatePrice's third argument. An item taken from the inventory shows its
				// selling price, with true as that argument. If neither grabbedShop nor grabbedInv
				// is above -1, the box stays shown with its previous text.
				if (grabbedShop > -1) {

					int shopPrice = calculatePrice(theItemID, itemRank, false);
					if (returnPrice > -1) {
						shopPrice = returnPrice;
					}
					priceDisplayText.text = shopPrice.ToString();
					// The price turns red only when it is strictly greater than DB.gold. A price
					// equal to the gold held stays white.
					if (shopPrice > DB.gold) {
						priceDisplayText.color = new Color(1f,0.2f,0.2f);
					}
					else {
						priceDisplayText.color = new Color(1f,1f,1f);
					}
					
					// The legendary box shows two extra costs, skill points in slot 0 and crystals
					// in slot 1. Each is checked on its own against DB.skillPoints or DB.crystals
					// and turns red when short.
					if (theItemID == (int)itemID.legendaryBox) {
						legendaryPriceDisplay.show = true;
						legendaryPriceText[0].text = DB.items.legendarySkillPrice.ToString();
						legendaryPriceText[1].text = DB.items.legendaryCrystalPrice.ToString();
						if (DB.skillPoints < DB.items.legendarySkillPrice) {
							legendaryPriceText[0].color = new Color(1f,0.2f,0.2f);
						}
						else {
							legendaryPriceText[0].color = new Color(1f,1f,1f);
						}

						if (DB.crystals < DB.items.legendaryCrystalPrice) {
							legendaryPriceText[1].color = new Color(1f,0.2f,0.2f);
						}
						else {
							legendaryPriceText[1].color = new Color(1f,1f,1f);
						}
					}
				}
				else if (grabbedInv > -1) {
					int sellPrice = calculatePrice(theItemID, itemRank, true);
					if (returnPrice > -1) {
						sellPrice = returnPrice;
					}
					priceDisplayText.text = sellPrice.ToString();
					priceDisplayText.color = new Color(1f,1f,1f);
				}

				// The price anchor moves left by half the rendered width of priceEdges plus 0.07.
				// For example, a width of 1.0 puts it at x = -0.57, so wider text shifts the group
				// further left.
				priceCenterPoint.localPosition = new Vector3(-0.07f - priceEdges.bounds.size.x * 0.5f,priceCenterPoint.localPosition.y,priceCenterPoint.localPosition.z);
			}
			else {
				priceDisplay.show = false;
				legendaryPriceDisplay.show = false;
			}
			
			// The "enchant" state shows the crystal cost to upgrade from the current rank and a
			// title carrying the rank.
			if (menuState == "enchant") {
				upgradeCrystal.enabled = true;
				
				//set upgrade button price
				int upgradeCost = calculateUpgradePrice(theItemID, itemRank);
				upgradePrice.text = upgradeCost.ToString();
				
				//set upgrade title
				upgradeTitle.text = DB.items.items[theItemID].itemName;
				// The title gets a rank suffix, so rank 2 shows the name followed by " +2". Rank 0
				// shows the bare name.
				if (itemRank > 0) {
					upgradeTitle.text = upgradeTitle.text + " +" + itemRank;
				}
				
				//set upgrade button scalings
				upgradeCrystalTran.localPosition = new Vector3(-0.1f - upgradePriceWidth.bounds.size.x * 0.5f,upgradeCrystalTran.localPosition.y,upgradeCrystalTran.localPosition.z);
				
				//set enchant title x scaling
				enchantTitleScale.localScale = new Vector3(1f,1f,1f);
				// Titles wider than 4.6 units shrink by three quarters of their relative
				// overshoot. Width 6.9 gives (6.9-4.6)/4.6 = 0.5, then 1 - 0.375 = 0.625. Width
				// 9.2 gives a scale of 0.25. The scale is reset to 1 first so shrinks from earlier
				// calls do not stack.
				if (enchantTextWidth.bounds.size.x > 4.6) {
					float titleScale = (enchantTextWidth.bounds.size.x - 4.6f)/4.6f;
					titleScale = 1f - titleScale * 0.75f;
					enchantTitleScale.localScale *= titleScale;
				}

				//active upgrade button
				if (upgradeCost > DB.crystals) {
					// The button is disabled and the price turned red only when the cost is
					// strictly greater than DB.crystals. Holding exactly the cost keeps the button
					// usable.
					notEnoughCrystals.enabled = true;
					upgradeButton.enabled = false;
					upgradePrice.color = new Color(1f,0.2f,0.2f);
				}
				else {
					notEnoughCrystals.enabled = false;
					upgradeButton.enabled = true;
					upgradePrice.color = new Color(1f,1f,1f);
				}
				
				//set upgrade title color
				if (itemRank == 0) {
					// Rank 0 is white. Non-trinkets move up one colour tier per rank: 1 green, 2
					// blue, 3 purple, 4 orange, 5 and above red. Trinkets take two ranks per tier:
					// 1–2, 3–4, 5–6, 7–8, 9 and above. A negative rank matches no branch and keeps
					// the previous colour.
					upgradeTitle.color = new Color(1f,1f,1f);
				}
				else if ((itemRank == 1 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						 (itemRank >= 1 && itemRank <= 2 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
					upgradeTitle.color = new Color(0.164f,0.929f,0.144f);
				}
				else if ((itemRank == 2 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						 (itemRank >= 3 && itemRank <= 4 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
					upgradeTitle.color = new Color(0.074f,0.687f,1f);
				}
				else if ((itemRank == 3 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						 (itemRank >= 5 && itemRank <= 6 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
					upgradeTitle.color = new Color(0.722f,0.308f,1f);
				}
				else if ((itemRank == 4 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						 (itemRank >= 7 && itemRank <= 8 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
					upgradeTitle.color = new Color(1f,0.64f,0f);
				}
				else if ((itemRank >= 5 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						 (itemRank >= 9 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
					upgradeTitle.color = new Color(1f,0.2f,0.2f);
				}
			}

			// Party comparison only runs while no gear is grabbed and no gear slot is selected.
			// Otherwise the arrows and greyouts stay hidden from the reset at the top.
			if (grabbedGear == -1 && selectedGearSlot == -1) {
				for (int i = 0; i < 4; i++) {
					bool anyStatUp = false;
					bool anyStatDown = false;
					bool noPerms = false;
					
					// An empty party slot leaves all three flags false, so its arrows and greyout
					// are turned off below.
					if (DB.activeParty[i] != heroID.empty) {
						// noPerms starts true for a real hero. It turns false once any of the
						// hero's four equipment slots lists this item's type among its allowed
						// types.
						noPerms = true;
						for (int j = 0; j < 4; j++) {
							bool canEquip = false;
							// Every entry in the slot's permission list is scanned with no early
							// exit. A duplicate match only sets the same flags again.
							for (int k = 0; k < DB.heroes.heroes[(int)DB.activeParty[i]].itemPermissions[j].itemTypes.Length; k++) {
								if (DB.heroes.heroes[(int)DB.activeParty[i]].itemPermissions[j].itemTypes[k] == DB.items.items[theItemID].itemType) {
									canEquip = true;
									noPerms = false;
								}
							}
							
							if (canEquip) {
								// Only permitted slots compare against their equipped item. The
								// equipped id and rank index the same DB.items table as the shown
								// item.
								int equippedID = (int)DB.heroes.heroes[(int)DB.activeParty[i]].equipment[j].id;
								int equippedRank = DB.heroes.heroes[(int)DB.activeParty[i]].equipment[j].rank;
								// An empty permitted slot counts as a gain. It also clears any
								// down flag set by an earlier slot of the same hero, though a
								// later slot can set it again.
								if (equippedID == (int)itemID.empty) {
									anyStatUp = true;
									anyStatDown = false;
								}
								else {
									//WP
									if ((DB.items.items[equippedID].baseStats.weaponPower + DB.items.items[equippedID].bonusPerRank.weaponPower * equippedRank) > 
										(DB.items.items[theItemID].baseStats.weaponPower + DB.items.items[theItemID].bonusPerRank.weaponPower * itemRank)) {
										// Each stat on both sides is base + bonusPerRank * rank.
										// For example, base 10, 2 per rank, rank 3 gives 16. A
										// higher equipped value flags a loss, a lower one a gain,
										// and equal values flag nothing. The flags are only ever
										// set, so one better stat and one worse stat show both
										// arrows.
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.weaponPower + DB.items.items[equippedID].bonusPerRank.weaponPower * equippedRank) < 
										(DB.items.items[theItemID].baseStats.weaponPower + DB.items.items[theItemID].bonusPerRank.weaponPower * itemRank)) {
										anyStatUp = true;
									}
									//AP
									if ((DB.items.items[equippedID].baseStats.abilityPower + DB.items.items[equippedID].bonusPerRank.abilityPower * equippedRank) > 
										(DB.items.items[theItemID].baseStats.abilityPower + DB.items.items[theItemID].bonusPerRank.abilityPower * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.abilityPower + DB.items.items[equippedID].bonusPerRank.abilityPower * equippedRank) < 
										(DB.items.items[theItemID].baseStats.abilityPower + DB.items.items[theItemID].bonusPerRank.abilityPower * itemRank)) {
										anyStatUp = true;
									}
									//armor
									if ((DB.items.items[equippedID].baseStats.armor + DB.items.items[equippedID].bonusPerRank.armor * equippedRank) > 
										(DB.items.items[theItemID].baseStats.armor + DB.items.items[theItemID].bonusPerRank.armor * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.armor + DB.items.items[equippedID].bonusPerRank.armor * equippedRank) < 
										(DB.items.items[theItemID].baseStats.armor + DB.items.items[theItemID].bonusPerRank.armor * itemRank)) {
										anyStatUp = true;
									}
									//deflection
									if ((DB.items.items[equippedID].baseStats.deflection + DB.items.items[equippedID].bonusPerRank.deflection * equippedRank) > 
										(DB.items.items[theItemID].baseStats.deflection + DB.items.items[theItemID].bonusPerRank.deflection * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.deflection + DB.items.items[equippedID].bonusPerRank.deflection * equippedRank) < 
										(DB.items.items[theItemID].baseStats.deflection + DB.items.items[theItemID].bonusPerRank.deflection * itemRank)) {
										anyStatUp = true;
									}
									//critchance
									if ((DB.items.items[equippedID].baseStats.critChance + DB.items.items[equippedID].bonusPerRank.critChance * equippedRank) > 
										(DB.items.items[theItemID].baseStats.critChance + DB.items.items[theItemID].bonusPerRank.critChance * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.critChance + DB.items.items[equippedID].bonusPerRank.critChance * equippedRank) < 
										(DB.items.items[theItemID].baseStats.critChance + DB.items.items[theItemID].bonusPerRank.critChance * itemRank)) {
										anyStatUp = true;
									}
									//critpower
									if ((DB.items.items[equippedID].baseStats.critPower + DB.items.items[equippedID].bonusPerRank.critPower * equippedRank) > 
										(DB.items.items[theItemID].baseStats.critPower + DB.items.items[theItemID].bonusPerRank.critPower * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.critPower + DB.items.items[equippedID].bonusPerRank.critPower * equippedRank) < 
										(DB.items.items[theItemID].baseStats.critPower + DB.items.items[theItemID].bonusPerRank.critPower * itemRank)) {
										anyStatUp = true;
									}
									//haste
									if ((DB.items.items[equippedID].baseStats.haste + DB.items.items[equippedID].bonusPerRank.haste * equippedRank) > 
										(DB.items.items[theItemID].baseStats.haste + DB.items.items[theItemID].bonusPerRank.haste * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.haste + DB.items.items[equippedID].bonusPerRank.haste * equippedRank) < 
										(DB.items.items[theItemID].baseStats.haste + DB.items.items[theItemID].bonusPerRank.haste * itemRank)) {
										anyStatUp = true;
									}
									//skillhaste
									if ((DB.items.items[equippedID].baseStats.skillHaste + DB.items.items[equippedID].bonusPerRank.skillHaste * equippedRank) > 
										(DB.items.items[theItemID].baseStats.skillHaste + DB.items.items[theItemID].bonusPerRank.skillHaste * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.skillHaste + DB.items.items[equippedID].bonusPerRank.skillHaste * equippedRank) < 
										(DB.items.items[theItemID].baseStats.skillHaste + DB.items.items[theItemID].bonusPerRank.skillHaste * itemRank)) {
										anyStatUp = true;
									}
									//regen
									if ((DB.items.items[equippedID].baseStats.regen + DB.items.items[equippedID].bonusPerRank.regen * equippedRank) > 
										(DB.items.items[theItemID].baseStats.regen + DB.items.items[theItemID].bonusPerRank.regen * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.regen + DB.items.items[equippedID].bonusPerRank.regen * equippedRank) < 
										(DB.items.items[theItemID].baseStats.regen + DB.items.items[theItemID].bonusPerRank.regen * itemRank)) {
										anyStatUp = true;
									}
									//bonushealing
									if ((DB.items.items[equippedID].baseStats.bonusHealing + DB.items.items[equippedID].bonusPerRank.bonusHealing * equippedRank) > 
										(DB.items.items[theItemID].baseStats.bonusHealing + DB.items.items[theItemID].bonusPerRank.bonusHealing * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.bonusHealing + DB.items.items[equippedID].bonusPerRank.bonusHealing * equippedRank) < 
										(DB.items.items[theItemID].baseStats.bonusHealing + DB.items.items[theItemID].bonusPerRank.bonusHealing * itemRank)) {
										anyStatUp = true;
									}
									//nocooldownchance
									if ((DB.items.items[equippedID].baseStats.noCooldownChance + DB.items.items[equippedID].bonusPerRank.noCooldownChance * equippedRank) > 
										(DB.items.items[theItemID].baseStats.noCooldownChance + DB.items.items[theItemID].bonusPerRank.noCooldownChance * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.noCooldownChance + DB.items.items[equippedID].bonusPerRank.noCooldownChance * equippedRank) < 
										(DB.items.items[theItemID].baseStats.noCooldownChance + DB.items.items[theItemID].bonusPerRank.noCooldownChance * itemRank)) {
										anyStatUp = true;
									}
									//lifedrain
									if ((DB.items.items[equippedID].baseStats.lifeDrain + DB.items.items[equippedID].bonusPerRank.lifeDrain * equippedRank) > 
										(DB.items.items[theItemID].baseStats.lifeDrain + DB.items.items[theItemID].bonusPerRank.lifeDrain * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.lifeDrain + DB.items.items[equippedID].bonusPerRank.lifeDrain * equippedRank) < 
										(DB.items.items[theItemID].baseStats.lifeDrain + DB.items.items[theItemID].bonusPerRank.lifeDrain * itemRank)) {
										anyStatUp = true;
									}
									//movespeed
									if ((DB.items.items[equippedID].baseStats.moveSpeed + DB.items.items[equippedID].bonusPerRank.moveSpeed * equippedRank) > 
										(DB.items.items[theItemID].baseStats.moveSpeed + DB.items.items[theItemID].bonusPerRank.moveSpeed * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.moveSpeed + DB.items.items[equippedID].bonusPerRank.moveSpeed * equippedRank) < 
										(DB.items.items[theItemID].baseStats.moveSpeed + DB.items.items[theItemID].bonusPerRank.moveSpeed * itemRank)) {
										anyStatUp = true;
									}
									//bonusxp
									if ((DB.items.items[equippedID].baseStats.bonusXP + DB.items.items[equippedID].bonusPerRank.bonusXP * equippedRank) > 
										(DB.items.items[theItemID].baseStats.bonusXP + DB.items.items[theItemID].bonusPerRank.bonusXP * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.bonusXP + DB.items.items[equippedID].bonusPerRank.bonusXP * equippedRank) < 
										(DB.items.items[theItemID].baseStats.bonusXP + DB.items.items[theItemID].bonusPerRank.bonusXP * itemRank)) {
										anyStatUp = true;
									}
									//bonusGold
									if ((DB.items.items[equippedID].baseStats.bonusGold + DB.items.items[equippedID].bonusPerRank.bonusGold * equippedRank) > 
										(DB.items.items[theItemID].baseStats.bonusGold + DB.items.items[theItemID].bonusPerRank.bonusGold * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.bonusGold + DB.items.items[equippedID].bonusPerRank.bonusGold * equippedRank) < 
										(DB.items.items[theItemID].baseStats.bonusGold + DB.items.items[theItemID].bonusPerRank.bonusGold * itemRank)) {
										anyStatUp = true;
									}
									//maxHealth
									if ((DB.items.items[equippedID].baseStats.maxHealth + DB.items.items[equippedID].bonusPerRank.maxHealth * equippedRank) > 
										(DB.items.items[theItemID].baseStats.maxHealth + DB.items.items[theItemID].bonusPerRank.maxHealth * itemRank)) {
										anyStatDown = true;
									}
									else if ((DB.items.items[equippedID].baseStats.maxHealth + DB.items.items[equippedID].bonusPerRank.maxHealth * equippedRank) < 
										(DB.items.items[theItemID].baseStats.maxHealth + DB.items.items[theItemID].bonusPerRank.maxHealth * itemRank)) {
										anyStatUp = true;
									}

								}
							}
						}
					}
					
					// Each arrow's enabled state is assigned from the flags, which overrides the
					// reset at the top for this slot.
					if (anyStatUp) {
						conArrows[i*2].enabled = true;
					}
					else {
						conArrows[i*2].enabled = false;
					}
					if (anyStatDown) {
						conArrows[i*2+1].enabled = true;
					}
					else {
						conArrows[i*2+1].enabled = false;
					}
					if (noPerms) {
						// The portrait greys out only when the hero has no slot that allows this
						// item type.
						portraitGreyout[i].enabled = true;
					}
					else {
						portraitGreyout[i].enabled = false;
					}
				}
			}
			// Text and icons are rebuilt only when the id or rank changed since the last call. A
			// new rank of the same item still rebuilds, since the title suffix and stat values
			// depend on it.
			if (theItemID != mostRecentDescription || itemRank != mostRecentDescriptionRank) {
				
				// Icons are cleared only here, so an unchanged item keeps the icons shown last
				// time.
				for (int i = 0; i < descriptionIcons.Length; i++) {
					descriptionIcons[i].enabled = false;
				}
				
				//title
				descriptionTitle.text = DB.items.items[theItemID].itemName;
				if (itemRank > 0) {
					enchantLevelText.text = "+" + itemRank.ToString();
					// The "+rank" label is placed 0.12 units right of the title renderer's right
					// edge.
					enchantLevel.position = new Vector3(descriptionTitleRend.bounds.max.x + 0.12f, enchantLevel.position.y, enchantLevel.position.z);
					// These are the same tiers as the enchant title, with slightly different
					// shades. Below, the title copies this colour, so a ranked item's name and
					// suffix match.
					if ((itemRank == 1 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						(itemRank >= 1 && itemRank <= 2 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
						enchantLevelText.color = new Color(0.125f,0.718f,0.109f);
					}
					else if ((itemRank == 2 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						(itemRank >= 3 && itemRank <= 4 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
						enchantLevelText.color = new Color(0f,0.59f,0.887f);
					}
					else if ((itemRank == 3 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						(itemRank >= 5 && itemRank <= 6 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
						enchantLevelText.color = new Color(0.593f,0.23f,0.914f);
					}
					else if ((itemRank == 4 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						(itemRank >= 7 && itemRank <= 8 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
						enchantLevelText.color = new Color(0.746f,0.48f,0f);
					}
					else if ((itemRank >= 5 && DB.items.items[theItemID].itemType != ItemType.trinket) ||
						(itemRank >= 9 && DB.items.items[theItemID].itemType == ItemType.trinket)) {
						enchantLevelText.color = new Color(0.886f,0.05f,0.05f);
					}
					
					descriptionTitle.color = enchantLevelText.color;
				}
				else {
					enchantLevelText.text = "";
					// Unranked titles use the same brown as the empty panel, and the suffix is
					// blanked.
					descriptionTitle.color = new Color(0.324f,0.261f,0.152f);
				}
				
				// The visible body and detail fields are emptied. Their target strings hold the
				// full text, and both head positions restart at 0.
				descriptionBody.text = "";
				trinketDetailsField.text = "";
				trinketDetailsTarget = "";
				
				descriptionBodyHead = 0;
				descriptionBodyTarget = DB.items.items[theItemID].description;
				trinketDetailsHead = 0;
				
				// Cache items get no detail line, and their detail target stays empty. Every other
				// type gets an extra newline followed by trinketDetailString's output.
				if (DB.items.items[theItemID].itemType != ItemType.cache) {
					trinketDetailsTarget = "\n" + trinketDetailString(theItemID, itemRank);
				
					if (itemRank <= 1) {
						// Rank 0 and 1 use the green shade. Higher ranks reuse the rank colour
						// just set on enchantLevelText, so a rank 2 trinket is still green.
						trinketDetailsField.color = new Color(0.125f,0.718f,0.109f);
					}
					else {
						trinketDetailsField.color = enchantLevelText.color;
					}
				}
				
				//stat icons under the description
				int iconSlot = 0;
				// Icons depend only on base stats, not on the per-rank bonus. They fill
				// descriptionIcons from slot 0 in a fixed order, one per positive stat. Up to
				// sixteen stats can each take a slot.
				if (DB.items.items[theItemID].baseStats.weaponPower > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[0].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.armor > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[1].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.maxHealth > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[2].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.deflection > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[3].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.critChance > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[4].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.critPower > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[5].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.haste > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[6].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.skillHaste > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[7].mySprite;
					iconSlot++;
				}
				// abilityPower uses statDefinitions[15] even though it sits between skillHaste and
				// regen in this order. Its icon is placed after the skill haste icon.
				if (DB.items.items[theItemID].baseStats.abilityPower > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[15].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.regen > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[8].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.bonusHealing > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[9].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.noCooldownChance > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[10].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.lifeDrain > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[11].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.moveSpeed > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[12].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.bonusXP > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[13].mySprite;
					iconSlot++;
				}
				if (DB.items.items[theItemID].baseStats.bonusGold > 0) {
					descriptionIcons[iconSlot].enabled = true;
					descriptionIcons[iconSlot].sprite = statDefinitions[14].mySprite;
					iconSlot++;
				}
			}
		}
		
		// These are saved on every path, including the empty item, and the text skip check at the
		// next call compares against them.
		mostRecentDescriptionRank = itemRank;
		mostRecentDescription = theItemID;
	}

	/// <summary>
	/// Builds the detail line as "\n\n(" followed by entries joined with "/" and a closing ")". If
	/// no ranked stat is positive, the result is "\n\n()". Entry order differs from the icon order
	/// above.
	/// </summary>
	string trinketDetailString(int theItemID, int itemRank) {
		string details = "\n\n(";
		// Only the sixteen fields below are set on the new StatPack. Each is base + bonusPerRank *
		// itemRank, the same formula the party comparison uses.
		StatPack itemStats = new StatPack();
		itemStats.weaponPower = DB.items.items[theItemID].baseStats.weaponPower + DB.items.items[theItemID].bonusPerRank.weaponPower * itemRank;
		itemStats.abilityPower = DB.items.items[theItemID].baseStats.abilityPower + DB.items.items[theItemID].bonusPerRank.abilityPower * itemRank;
		itemStats.armor = DB.items.items[theItemID].baseStats.armor + DB.items.items[theItemID].bonusPerRank.armor * itemRank;
		itemStats.deflection = DB.items.items[theItemID].baseStats.deflection + DB.items.items[theItemID].bonusPerRank.deflection * itemRank;
		itemStats.critChance = DB.items.items[theItemID].baseStats.critChance + DB.items.items[theItemID].bonusPerRank.critChance * itemRank;
		itemStats.critPower = DB.items.items[theItemID].baseStats.critPower + DB.items.items[theItemID].bonusPerRank.critPower * itemRank;
		itemStats.haste = DB.items.items[theItemID].baseStats.haste + DB.items.items[theItemID].bonusPerRank.haste * itemRank;
		itemStats.skillHaste = DB.items.items[theItemID].baseStats.skillHaste + DB.items.items[theItemID].bonusPerRank.skillHaste * itemRank;
		itemStats.regen = DB.items.items[theItemID].baseStats.regen + DB.items.items[theItemID].bonusPerRank.regen * itemRank;
		itemStats.bonusHealing = DB.items.items[theItemID].baseStats.bonusHealing + DB.items.items[theItemID].bonusPerRank.bonusHealing * itemRank;
		itemStats.bonusXP = DB.items.items[theItemID].baseStats.bonusXP + DB.items.items[theItemID].bonusPerRank.bonusXP * itemRank;
		itemStats.bonusGold = DB.items.items[theItemID].baseStats.bonusGold + DB.items.items[theItemID].bonusPerRank.bonusGold * itemRank;
		itemStats.moveSpeed = DB.items.items[theItemID].baseStats.moveSpeed + DB.items.items[theItemID].bonusPerRank.moveSpeed * itemRank;
		itemStats.lifeDrain = DB.items.items[theItemID].baseStats.lifeDrain + DB.items.items[theItemID].bonusPerRank.lifeDrain * itemRank;
		itemStats.maxHealth = DB.items.items[theItemID].baseStats.maxHealth + DB.items.items[theItemID].bonusPerRank.maxHealth * itemRank;
		itemStats.noCooldownChance = DB.items.items[theItemID].baseStats.noCooldownChance + DB.items.items[theItemID].bonusPerRank.noCooldownChance * itemRank;
		if (itemStats.bonusGold > 0) {
			// The separator test compares against the opening prefix. Any earlier entry makes the
			// string longer, so every entry after the first gets a leading "/".
			if (details != "\n\n(") {
				details += "/";
			}
			// Fractional stats are multiplied by 100 for a percent, for example 0.15 becomes 15
			// before roundStat. roundStat is given false as its second argument here.
			details += "+" + roundStat(itemStats.bonusGold * 100f,false) + "% 财富";
		}
		if (itemStats.bonusXP > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.bonusXP * 100f,false) + "% 知识";
		}
		if (itemStats.moveSpeed > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.moveSpeed * 100f,false) + "% 移速";
		}
		if (itemStats.lifeDrain > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.lifeDrain * 100f,false) + "% 吸血";
		}
		if (itemStats.noCooldownChance > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			// noCooldownChance is printed with % but without the ×100, so its stored value is
			// shown as the percent itself. critChance and deflection below are handled the same
			// way.
			details += "+" + roundStat(itemStats.noCooldownChance,false) + "% 倒带";
		}
		if (itemStats.bonusHealing > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.bonusHealing * 100f,false) + "% 治疗";
		}
		if (itemStats.regen > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			// Regen is a flat number, with no % and no ×100, and is the first entry to pass true
			// to roundStat. maxHealth, armor and weaponPower below do the same.
			details += "+" + roundStat(itemStats.regen,true) + " 恢复";
		}
		if (itemStats.abilityPower > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.abilityPower *100f,false) + "% 技能能量";
		}
		if (itemStats.skillHaste > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.skillHaste *100f,false) + "% 技能速度";
		}
		if (itemStats.haste > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.haste * 100f,false) + "% 急速";
		}
		if (itemStats.critPower > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.critPower *100f,false) + "% 暴击能量";
		}
		if (itemStats.critChance > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.critChance,false) + "% 暴击";
		}
		if (itemStats.deflection > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.deflection,false) + "% 偏转";
		}			
		if (itemStats.maxHealth > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.maxHealth,true) + " 血量";
		}
		if (itemStats.armor > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			details += "+" + roundStat(itemStats.armor,true) + " 护甲";
		}
		if (itemStats.weaponPower > 0) {
			if (details != "\n\n(") {
				details += "/";
			}
			
			// Weapon power is checked last, so when present it is always the final entry before
			// the closing parenthesis.
			details += "+" + roundStat(itemStats.weaponPower,true) + " 能量";
		}
		
		details += ")";
		
		return details;
	}
}
