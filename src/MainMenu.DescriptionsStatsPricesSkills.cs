/*
 * Runs the main menu's description panel, stat list, price readouts, drag hints and skill screens
 * for the hero in the selected party slot. Each update*Description method clears the panel, sets a
 * title and loads descriptionBodyTarget with descriptionBodyHead at zero. textPrint then reveals
 * that text a character at a time, advancing by Time.deltaTime on each call, and afterwards
 * reveals trinketDetailsTarget. The price helpers read tier tables from DB; they drive which
 * UISliders buttons appear and what upgradeSelectedItem and unlockNextActive subtract.
 * validDestination uses whichever of grabbedInv, grabbedShop and grabbedGear is first not -1, and
 * leaves the hovered slot in destinationInv and destinationGear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public partial class MainMenu : Photon.MonoBehaviour {
	/// <summary>
	/// Hides all icons, sliders 23 to 25 and both price displays, then shows the hero's name and
	/// title and shows one action. If the hero is in the selected slot, slider 24 appears, except
	/// in slot 0 when party slot 1 is empty. An unlocked hero elsewhere gets slider 23. A locked
	/// hero gets a price from calculateHeroPrice, and slider 25 appears only when DB.gold covers
	/// that price.
	/// </summary>
	void updateHeroDescription(int theHero){
		//turn off all the icons
		for (int i = 0; i < descriptionIcons.Length; i++){
			descriptionIcons[i].enabled = false;
		}
		UISliders[23].show = false;
		UISliders[24].show = false;
		UISliders[25].show = false;
		priceDisplay.show = false;
		legendaryPriceDisplay.show = false;
		//Update descriptions
		descriptionTitle.text = DB.heroes.heroes[theHero].heroName;//The title text (i.e. 'Dimwater Dixon')
		heroClassDisplay.text = DB.heroes.heroes[theHero].heroTitle;//The hero's title (i.e. 'Swashbuckler')
		descriptionIcons[0].enabled = true;//turn on the help icon
		//which help icon?
		if (DB.heroes.heroes[theHero].heroClass == HeroClass.melee){
			descriptionIcons[0].sprite = statDefinitions[1].mySprite;
		} else if (DB.heroes.heroes[theHero].heroClass == HeroClass.support){
			descriptionIcons[0].sprite = statDefinitions[2].mySprite;
		} else {
			descriptionIcons[0].sprite = statDefinitions[0].mySprite;
		}
		// Clearing both fields and zeroing descriptionBodyHead restarts textPrint's reveal from
		// the first character of the new description.
		descriptionBody.text = string.Empty;
		trinketDetailsField.text = string.Empty;
		trinketDetailsTarget = string.Empty;
		descriptionBodyHead = 0;
		descriptionBodyTarget = DB.heroes.heroes[theHero].description;//The body text (i.e. 'Once a Naval officer, Dimwater picked up his trade from the Captain himself.')'
		
		//Show the correct button
		//was it the slot we had selected? only have /remove/ buttons in the middle column (which in code is slot zero)
		if ((int)DB.activeParty[selectedHeroSlot] == theHero){
			if (selectedHeroSlot == 0 && DB.activeParty[1] == heroID.empty){//in the middle column, but no one else is there, no sub menu for you
			} else {
				UISliders[24].show = true;
			}
		} else {
			//Slot is unlocked, and occupied, show buy button
			//Was it not the slot we had selected? show buy button
			if (DB.heroes.heroes[theHero].unlocked){
				UISliders[23].show = true;
			} else {
				priceDisplay.show = true;
				int price = calculateHeroPrice();
				priceDisplayText.text = price.ToString();
				// The price turns red and no buy slider is shown when gold falls short. For
				// example, a price of 500 with 300 gold shows red with no button, while 500 with
				// 500 gold shows white with slider 25.
				if (price > DB.gold){
					priceDisplayText.color = new Color(1f, 0.2f, 0.2f);
				} else {
					priceDisplayText.color = new Color(1f, 1f, 1f);
					UISliders[25].show = true;
				}
				// Puts the price group's anchor 0.07 plus half the priceEdges renderer width to
				// the left of zero, keeping y and z. For example, a width of 0.4 gives x = -0.27,
				// so the group's position shifts with the width of the price text.
				priceCenterPoint.localPosition = new Vector3(-0.07f-priceEdges.bounds.size.x*0.5f,priceCenterPoint.localPosition.y,priceCenterPoint.localPosition.z);
			}
		}
	}
	/// <summary>
	/// Shows a stat definition in the panel and clears the hero-specific extras: sliders 18 to 20,
	/// the cooldown, class and enchant texts, the connection arrows and the portrait greyouts. It
	/// sets statWasSelected, which updateSkillDescription clears again.
	/// </summary>
	void updateStatDescription(int theStatDefinition){
		UISliders[18].show = false;
		UISliders[19].show = false;
		UISliders[20].show = false;
		statWasSelected = true;
		//turn off all the icons
		for (int i = 0; i < descriptionIcons.Length; i++){
			descriptionIcons[i].enabled = false;
		}
		for (int i = 0; i < conArrows.Length; i++){
			conArrows[i].enabled = false;
			// Only the first four portraitGreyout entries are touched, so this relies on conArrows
			// having at least four entries for all four greyouts to be cleared.
			if (i < 4) portraitGreyout[i].enabled = false;
		}
		cooldownDisplay.text = string.Empty;
		heroClassDisplay.text = string.Empty;
		enchantLevelText.text = string.Empty;
		//Update descriptions
		descriptionTitle.text = statDefinitions[theStatDefinition].name;//The title text (i.e. 'Dimwater Dixon')
		descriptionBody.text = string.Empty;
		trinketDetailsField.text = string.Empty;
		trinketDetailsTarget = string.Empty;
		descriptionBodyHead = 0;
		descriptionBodyTarget = statDefinitions[theStatDefinition].description;//The body text (i.e. 'Once a Naval officer, Dimwater picked up his trade from the Captain himself.')'
		// Both trackers are set to -1 here, as updateSkillDescription also does, whenever a
		// non-item description takes over the panel.
		mostRecentDescriptionRank = -1;
		mostRecentDescription = -1;
		descriptionTitle.color = new Color(0.324f,0.261f,0.152f);//reset the title colour
	}
	/// <summary>
	/// Describes either a core (active) skill or a talent of the hero in the selected slot, chosen
	/// by activeSkill, with skillSlot indexing coreSkills or talents. It first hides sliders 18 to
	/// 21 and the price displays, and drops any stat selection so the stat panel shows no glow.
	/// </summary>
	void updateSkillDescription(int skillSlot, bool activeSkill){
		UISliders[18].show = false;
		UISliders[19].show = false;
		UISliders[20].show = false;
		UISliders[21].show = false;
		priceDisplay.show = false;
		legendaryPriceDisplay.show = false;



		cooldownDisplay.text = string.Empty;
		heroClassDisplay.text = string.Empty;
		trinketDetailsField.text = string.Empty;
		trinketDetailsTarget = string.Empty;
		statWasSelected = false;
		// Moving the glow to x = -100 puts it off screen rather than disabling it.
		statSelectGlow.localPosition = new Vector3(-100f,0f,0f);
		for (int i = 0; i < statSlots.Length; i++){
			statSlots[i].underGlowActive = false;
		}
		for (int i = 0; i < descriptionIcons.Length; i++){
			descriptionIcons[i].enabled = false;
		}
		mostRecentDescriptionRank = -1;
		mostRecentDescription = -1;
		descriptionTitle.color = new Color(0.324f,0.261f,0.152f);//reset the title colour
		enchantLevelText.text = string.Empty;

		int heroSelected = (int)DB.activeParty[selectedHeroSlot];
		//Update descriptions
		if (activeSkill){
			// With no talent points the third core skill is hidden: the title is "???" and the
			// body is a fixed hint. No icon or cooldown is shown.
			if (DB.heroes.heroes[heroSelected].talentPoints == 0 && skillSlot == 2){
				descriptionTitle.text = "???";
				descriptionBody.text = string.Empty;
				descriptionBodyHead = 0;
				descriptionBodyTarget = "学习前面的技能以便解锁.";
			} else {
				descriptionTitle.text = DB.heroes.heroes[heroSelected].coreSkills[skillSlot].name;//The title text (i.e. 'Mow 'Em Down')
				descriptionBody.text = string.Empty;
				descriptionBodyHead = 0;
				descriptionBodyTarget = DB.heroes.heroes[heroSelected].coreSkills[skillSlot].description;//The body text (i.e. 'Unleashes a hail of bullets.')'
				descriptionIcons[0].enabled = true;
				descriptionIcons[0].sprite = statDefinitions[16].mySprite;
				cooldownDisplay.text = DB.heroes.heroes[heroSelected].coreSkills[skillSlot].cooldown.ToString();
			}
			// talentPoints counts the core skills learned beyond slot 0. The learn price therefore
			// shows on slot 1 at zero points and on slot 2 at one point. At two points no slot
			// qualifies.
			if ((DB.heroes.heroes[heroSelected].talentPoints == 0 && skillSlot == 1) || (DB.heroes.heroes[heroSelected].talentPoints == 1 && skillSlot == 2)){//It's going to be the next slot
				UISliders[19].show = true;
				int price = calculateSkillPrice(heroSelected);
				skillPriceText.text = price.ToString();
				// Skill purchases are paid in DB.skillPoints, not gold. Slider 19 shows the price
				// either way, and slider 18 (learn) appears only when the points cover it.
				if (price > DB.skillPoints){
					skillPriceText.color = new Color(1f, 0.2f, 0.2f);
				} else {
					skillPriceText.color = new Color(1f, 1f, 1f);
					UISliders[18].show = true;
				}
				// Same anchoring rule as the gold price, using the skill price text's renderer
				// width.
				skillPriceRoot.localPosition = new Vector3(-0.07f-skillPriceWidth.bounds.size.x*0.5f,skillPriceRoot.localPosition.y,skillPriceRoot.localPosition.z);
			}
		} else {
			descriptionTitle.text = DB.heroes.heroes[heroSelected].talents[skillSlot].name;//The title text (i.e. 'Mow 'Em Down')
			descriptionBody.text = string.Empty;
			descriptionBodyHead = 0;
			descriptionBodyTarget = DB.heroes.heroes[heroSelected].talents[skillSlot].description;//The body text (i.e. 'Unleashes a hail of bullets.')'
			// An inactive talent offers a purchase in skill points through slider 20. An active
			// one offers a gold refund at DB.talentRefundPrice through slider 21, and each button
			// appears only when affordable.
			if (!DB.heroes.heroes[heroSelected].talents[skillSlot].active){
				UISliders[19].show = true;
				int price = calculateSkillPrice(heroSelected);
				skillPriceText.text = price.ToString();
				if (price > DB.skillPoints){
					skillPriceText.color = new Color(1f, 0.2f, 0.2f);
				} else {
					skillPriceText.color = new Color(1f, 1f, 1f);
					UISliders[20].show = true;
				}
				skillPriceRoot.localPosition = new Vector3(-0.07f-skillPriceWidth.bounds.size.x*0.5f,skillPriceRoot.localPosition.y,skillPriceRoot.localPosition.z);
			} else {
				priceDisplay.show = true;
				int price = DB.talentRefundPrice;
				priceDisplayText.text = price.ToString();
				if (price > DB.gold){
					priceDisplayText.color = new Color(1f, 0.2f, 0.2f);
				} else {
					priceDisplayText.color = new Color(1f, 1f, 1f);
					UISliders[21].show = true;
				}
				priceCenterPoint.localPosition = new Vector3(-0.07f-priceEdges.bounds.size.x*0.5f,priceCenterPoint.localPosition.y,priceCenterPoint.localPosition.z);
			}
			
		}
	}
	/// <summary>
	/// internalTimer drops by Time.deltaTime times textSpeed, and each pass through the loop adds 1
	/// back and emits one character. For example, with the timer at 0.5, textSpeed 30 and a 0.1 s
	/// frame, the timer becomes -2.5. Three characters are then emitted, leaving the timer at 0.5.
	/// The trinket details start only once the body is complete.
	/// </summary>
	void textPrint(){
		if (descriptionBodyHead < descriptionBodyTarget.Length){
			internalTimer -= Time.deltaTime*textSpeed;
			while (internalTimer <= 0 && descriptionBodyHead < descriptionBodyTarget.Length){
				internalTimer += 1;
				// At a space, the space and the following word are appended provisionally and the
				// renderer width is measured. If the line would exceed descriptionMaxWidth, the
				// text is restored with a newline in place of the space. Either way only the space
				// is consumed, and the word is then typed letter by letter.
				if (descriptionBodyTarget[descriptionBodyHead].ToString() == " "){
					string oldDescriptionBody = descriptionBody.text;
					descriptionBody.text += descriptionBodyTarget[descriptionBodyHead];
					for (int i = descriptionBodyHead+1; i < descriptionBodyTarget.Length; i++){
						if (descriptionBodyTarget[i].ToString() == " "){
							// Pushing i past the end stops the look-ahead at the next space, so
							// only one word is measured.
							i = descriptionBodyTarget.Length;
						} else {
							descriptionBody.text += descriptionBodyTarget[i];
						}
					}
					if (descriptionBodyRend.bounds.size.x > descriptionMaxWidth){
						descriptionBody.text = oldDescriptionBody+"\n";
						descriptionBodyHead++;
						// A newline is prefixed to the trinket details for every wrap in the body.
						// This keeps the two fields lined up vertically; the details are
						// reset whenever the description changes.
						trinketDetailsTarget = "\n"+trinketDetailsTarget;
					} else {
						descriptionBody.text = oldDescriptionBody + descriptionBodyTarget[descriptionBodyHead];
						descriptionBodyHead++;
					}
				} else {
					descriptionBody.text += descriptionBodyTarget[descriptionBodyHead];
					descriptionBodyHead++;
				}
			}
		} else if (trinketDetailsHead < trinketDetailsTarget.Length){
			internalTimer -= Time.deltaTime*textSpeed;
			while (internalTimer <= 0 && trinketDetailsHead < trinketDetailsTarget.Length){
				internalTimer += 1;
				trinketDetailsField.text += trinketDetailsTarget[trinketDetailsHead];
				trinketDetailsHead++;
			}
		}
	}
	/// <summary>
	/// For each of the four gear icons, the chaser light one index higher and the matching arrow
	/// are lit when the currently grabbed item could be dropped there. Each validDestination call
	/// overwrites destinationGear and destinationInv, so after this runs they describe
	/// gearIcons[3].
	/// </summary>
	void gearSlotHints(){
		if (validDestination(gearIcons[0].transform)){
			chaserLightsRend[1].enabled = true;
			arrowRends[0].enabled = true;
		} else {
			chaserLightsRend[1].enabled = false;
			arrowRends[0].enabled = false;
		}
		if (validDestination(gearIcons[1].transform)){
			chaserLightsRend[2].enabled = true;
			arrowRends[1].enabled = true;
		} else {
			chaserLightsRend[2].enabled = false;
			arrowRends[1].enabled = false;
		}
		if (validDestination(gearIcons[2].transform)){
			chaserLightsRend[3].enabled = true;
			arrowRends[2].enabled = true;
		} else {
			chaserLightsRend[3].enabled = false;
			arrowRends[2].enabled = false;
		}
		if (validDestination(gearIcons[3].transform)){
			chaserLightsRend[4].enabled = true;
			arrowRends[3].enabled = true;
		} else {
			chaserLightsRend[4].enabled = false;
			arrowRends[3].enabled = false;
		}
	}
	/// <summary>
	/// Works out which inventory or gear icon was given, storing its index or leaving -1, then
	/// applies the rules for the grabbed source. Setting i to 999 ends each search at the first
	/// match. If nothing is grabbed, the result is false.
	/// </summary>
	bool validDestination(Transform destinationIcon){
		destinationGear = -1;
		destinationInv = -1;
		for (var i = 0; i < inventoryIcons.Length; i++){
			if (destinationIcon == inventoryIcons[i].transform){
				destinationInv = i;
				i = 999;
			}
		}
		for (var i = 0; i < gearIcons.Length; i++){
			if (destinationIcon == gearIcons[i].transform){
				destinationGear = i;
				i = 999;
			}
		}
		// An item taken from the inventory may go to any inventory slot. It may go to a gear slot
		// only while a hero slot is selected and the item's type is listed in that hero's
		// itemPermissions for the slot.
		if (grabbedInv != -1){
			if (destinationInv > -1){
				return true;
			}
			if (destinationGear > -1 && selectedHeroSlot > -1){
				bool itemFits = false;
				int heroSelected = (int)DB.activeParty[selectedHeroSlot];
				for (var i = 0; i < DB.heroes.heroes[heroSelected].itemPermissions[destinationGear].itemTypes.Length; i++){
					if (DB.items.items[(int)grabbedItemID].itemType == DB.heroes.heroes[heroSelected].itemPermissions[destinationGear].itemTypes[i]){
						itemFits = true;
					}
				}
				if (itemFits){
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		} else if (grabbedShop != -1){
			// Shop items can only be dropped into an empty inventory slot. grabbedItemReturnPrice
			// replaces the calculated price when it is not -1.
			if (destinationInv > -1){
				//check it's not too expensive
				int price = calculatePrice((int)grabbedItemID, grabbedItemRank, false);
				if (grabbedItemReturnPrice > -1){
					price = grabbedItemReturnPrice;
				}
				// A legendaryBox ignores that price and instead needs gold, skill points and
				// crystals each at or above the legendary prices.
				if ((grabbedItemID != itemID.legendaryBox && DB.inventory[destinationInv].id == itemID.empty && DB.gold >= price) || 
					(grabbedItemID == itemID.legendaryBox && DB.inventory[destinationInv].id == itemID.empty && DB.gold >= DB.items.legendaryGoldPrice && 
						DB.skillPoints >= DB.items.legendarySkillPrice && DB.crystals >= DB.items.legendaryCrystalPrice)){
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		} else if (grabbedGear != -1){//if you picked something up from the gear bar
			if (destinationInv > -1){//ok you're dragging to the inventory
				if (grabbedGear == 0 && DB.inventory[destinationInv].id == itemID.empty){//you can't drag weapons to empty invs
					return false;
				} else if (grabbedGear != 0 && DB.inventory[destinationInv].id == itemID.empty){//you can unequip things into an empty inventory slot
					return true; } else {
					bool isValid = false;
					int heroSelected = (int)DB.activeParty[selectedHeroSlot];
					for (var i = 0; i < DB.heroes.heroes[heroSelected].itemPermissions[grabbedGear].itemTypes.Length; i++){
						if (DB.items.items[(int)DB.inventory[destinationInv].id].itemType == DB.heroes.heroes[heroSelected].itemPermissions[grabbedGear].itemTypes[i]){
							isValid = true;
						}
					}
					if (isValid){
						return true;
					} else {
						return false;
					}
				}
			} else if (grabbedGear >= 2 && destinationGear >= 2){
					return true;
				} else {
					return false;
				}
		} else {
			return false;
		}
	}
	/// <summary>
	/// Clears every stat slot, then fills the slots from the top in a fixed order, one for each
	/// stat that is positive. With compare set, a stat also gets a slot when cachedStats has it
	/// positive, so a stat reduced to zero still shows as a loss. A null pack leaves all slots
	/// cleared and totalStatsShown unchanged. statSlots needs at least sixteen entries if every
	/// stat can qualify.
	/// </summary>
	void updateStats(StatPack compiledStats, bool compare){
		//reset stat display
		for (int i = 0; i < statSlots.Length; i++){
			statSlots[i].underGlow.enabled = false;
			statSlots[i].myIcon.enabled = false;
			statSlots[i].myLine.enabled = false;
			statSlots[i].whichStat = -1;
			statSlots[i].active = false;
			statSlots[i].myText.text = string.Empty;
		}
		if (compiledStats != null){
			// cachedStats is filled only when empty, so the first pack seen becomes the baseline
			// that later compare calls measure against.
			if (cachedStats == null) { cachedStats = compiledStats; }
			int nextStatSlot = 0;
			//what stats got buffed/debuffed?
			//weapon Dmg
			if (compiledStats.weaponPower > 0f || (compare && cachedStats.weaponPower > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.weaponPower,cachedStats.weaponPower);
				statSlots[nextStatSlot].myText.text = roundStat(compiledStats.weaponPower, true);
				statSlots[nextStatSlot].whichStat = 0;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//armor
			if (compiledStats.armor > 0f || (compare && cachedStats.armor > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.armor,cachedStats.armor);
				statSlots[nextStatSlot].myText.text = roundStat(compiledStats.armor, true);
				statSlots[nextStatSlot].whichStat = 1;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//health
			if (compiledStats.maxHealth > 0f || (compare && cachedStats.maxHealth > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.maxHealth,cachedStats.maxHealth);
				statSlots[nextStatSlot].myText.text = roundStat(compiledStats.maxHealth, true);
				statSlots[nextStatSlot].whichStat = 2;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//deflection
			if (compiledStats.deflection > 0f || (compare && cachedStats.deflection > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.deflection,cachedStats.deflection);
				// Deflection, crit chance and no-cooldown chance are shown as stored, with a %
				// added. Most other fractional stats are multiplied by 100 first.
				statSlots[nextStatSlot].myText.text = roundStat(compiledStats.deflection, false)+"%";
				statSlots[nextStatSlot].whichStat = 3;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//crit chance
			if (compiledStats.critChance > 0f || (compare && cachedStats.critChance > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.critChance,cachedStats.critChance);
				statSlots[nextStatSlot].myText.text = roundStat(compiledStats.critChance, false)+"%";
				statSlots[nextStatSlot].whichStat = 4;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//crit power
			if (compiledStats.critPower > 0f || (compare && cachedStats.critPower > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.critPower,cachedStats.critPower);
				// Crit power is shown as a 150% base plus critPower times 100. For example, 0.25
				// displays as 175%.
				statSlots[nextStatSlot].myText.text = roundStat(compiledStats.critPower*100f+150f, true)+"%";
				statSlots[nextStatSlot].whichStat = 5;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//haste
			if (compiledStats.haste > 0f || (compare && cachedStats.haste > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.haste,cachedStats.haste);
				statSlots[nextStatSlot].myText.text = "+"+roundStat(compiledStats.haste*100f, false)+"%";
				statSlots[nextStatSlot].whichStat = 6;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//skill haste
			if (compiledStats.skillHaste > 0f || (compare && cachedStats.skillHaste > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.skillHaste,cachedStats.skillHaste);
				statSlots[nextStatSlot].myText.text = "+"+roundStat(compiledStats.skillHaste*100f,false)+"%";
				statSlots[nextStatSlot].whichStat = 7;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//ability power
			if (compiledStats.abilityPower > 0f || (compare && cachedStats.abilityPower > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.abilityPower,cachedStats.abilityPower);
				statSlots[nextStatSlot].myText.text = "+"+roundStat(compiledStats.abilityPower*100f,false)+"%";
				// Ability power uses statDefinitions[15] even though it is listed ninth here, so
				// whichStat is not the slot order.
				statSlots[nextStatSlot].whichStat = 15;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//regen
			if (compiledStats.regen > 0f || (compare && cachedStats.regen > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.regen,cachedStats.regen);
				statSlots[nextStatSlot].myText.text = "+"+roundStat(compiledStats.regen, true)+"hp";
				statSlots[nextStatSlot].whichStat = 8;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//healing
			if (compiledStats.bonusHealing > 0f || (compare && cachedStats.bonusHealing > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.bonusHealing,cachedStats.bonusHealing);
				statSlots[nextStatSlot].myText.text = "+"+roundStat(compiledStats.bonusHealing*100f,false)+"%";
				statSlots[nextStatSlot].whichStat = 9;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//no cooldown chance
			if (compiledStats.noCooldownChance > 0f || (compare && cachedStats.noCooldownChance > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.noCooldownChance,cachedStats.noCooldownChance);
				statSlots[nextStatSlot].myText.text = roundStat(compiledStats.noCooldownChance, false)+"%";
				statSlots[nextStatSlot].whichStat = 10;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//life leech
			if (compiledStats.lifeDrain > 0f || (compare && cachedStats.lifeDrain > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.lifeDrain,cachedStats.lifeDrain);
				statSlots[nextStatSlot].myText.text = roundStat(compiledStats.lifeDrain*100f, false)+"%";
				statSlots[nextStatSlot].whichStat = 11;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//move speed
			if (compiledStats.moveSpeed > 0f || (compare && cachedStats.moveSpeed > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.moveSpeed,cachedStats.moveSpeed);
				statSlots[nextStatSlot].myText.text = "+"+roundStat(compiledStats.moveSpeed*100f,false)+"%";
				statSlots[nextStatSlot].whichStat = 12;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//bonus xp
			if (compiledStats.bonusXP > 0f || (compare && cachedStats.bonusXP > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.bonusXP,cachedStats.bonusXP);
				statSlots[nextStatSlot].myText.text = "+"+roundStat(compiledStats.bonusXP*100f, false)+"%";
				statSlots[nextStatSlot].whichStat = 13;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			//bonus gold
			if (compiledStats.bonusGold > 0f || (compare && cachedStats.bonusGold > 0f)){
				statColoring(nextStatSlot, compare,compiledStats.bonusGold,cachedStats.bonusGold);
				statSlots[nextStatSlot].myText.text = "+"+roundStat(compiledStats.bonusGold*100f, false)+"%";
				statSlots[nextStatSlot].whichStat = 14;
				statSlots[nextStatSlot].myIcon.enabled = true;
				statSlots[nextStatSlot].myIcon.sprite = statDefinitions[statSlots[nextStatSlot].whichStat].mySprite;
				statSlots[nextStatSlot].myLine.enabled = true;
				statSlots[nextStatSlot].active = true;
				nextStatSlot++;
			}
			totalStatsShown = nextStatSlot;
		}
	}
	/// <summary>
	/// Colours one slot from the new value stat1 against the cached value stat2, using exact float
	/// equality. Equal values or no comparison give white text with no glow. A higher value gives
	/// white text with glow sprite 0, and a lower value gives orange text with glow sprite 1.
	/// </summary>
	void statColoring(int nextSlot, bool compare, float stat1, float stat2){
		if (!compare || (compare && stat1 == stat2)){//you're not comparing stats or they're the same go white
			statSlots[nextSlot].myText.color = new Color(1f,1f,1f);
			statSlots[nextSlot].underGlowActive = false;
		} else if (compare && stat1 > stat2){//this one is buffed! show the buff glow
			statSlots[nextSlot].myText.color = new Color(1f,1f,1f);
			statSlots[nextSlot].underGlowActive = true;
			statSlots[nextSlot].underGlow.sprite = underGlowSprites[0];
		} else if (compare && stat1 < stat2){//this one is debuffed! use orange text
			statSlots[nextSlot].myText.color = new Color(1f,0.76f,0f);
			statSlots[nextSlot].underGlowActive = true;
			statSlots[nextSlot].underGlow.sprite = underGlowSprites[1];
		}
	}
	/// <summary>
	/// For a non-trinket, the price is priceTiers[tier-1] times 1 + 0.3 per rank, scaled to a
	/// quarter when selling and truncated to an int. For example, a base of 100 at rank 2 sells for
	/// (int)(100*0.25*1.6) = 40. The item's tier must be at least 1.
	/// </summary>
	int calculatePrice(int whichItem, int whatRank, bool selling){
		float multiplier = 1f;
		if (selling) multiplier = 0.25f;
		int price = 0;
		if (DB.items.items[whichItem].itemType != ItemType.trinket){
			price = DB.items.priceTiers[DB.items.items[whichItem].tier-1];
			price = (int)(price*multiplier*(1f+(0.3f*whatRank)));
		} else {
			// A trinket's base tier is its rank clamped to 0 to 7, and only ranks above 7 add 30%
			// each. For example, rank 9 costs priceTiers[7]*1.6 when buying.
			price = DB.items.priceTiers[Mathf.Clamp(whatRank, 0,7)];
			if (whatRank > 7){
				price = (int)(price*multiplier*(1f+(0.3f*(whatRank-7f))));
			} else {
				price = (int)(price*multiplier);
			}
		}
		return price;
	}
	/// <summary>
	/// The price is skillPrices indexed by talentPoints, with the last entry reused once the points
	/// run past the table. For example, with 3 prices and 5 points, it returns skillPrices[2].
	/// </summary>
	int calculateSkillPrice(int selectedHero){
		int price = 0;
		if (DB.heroes.heroes[selectedHero].talentPoints < DB.heroes.skillPrices.Length){
			price = DB.heroes.skillPrices[DB.heroes.heroes[selectedHero].talentPoints];
		} else {
			price = DB.heroes.skillPrices[DB.heroes.skillPrices.Length-1];
		}
		return price;
	}
	/// <summary>
	/// For a non-trinket, the crystal cost index is tier-1 plus rank, capped at the last entry. For
	/// example, tier 3 at rank 2 reads upgradePriceTiers[4]. Trinkets index their own table by rank
	/// with the same cap.
	/// </summary>
	int calculateUpgradePrice(int whichItem, int whatRank){
		int price = 0;
		if (DB.items.items[whichItem].itemType != ItemType.trinket){
			int tierIndex = DB.items.items[whichItem].tier-1+whatRank;
			if (tierIndex >= DB.items.upgradePriceTiers.Length){
				tierIndex = DB.items.upgradePriceTiers.Length-1;
			}
			price = DB.items.upgradePriceTiers[tierIndex];
		} else {
			if (whatRank >= DB.items.trinketUpgradePriceTiers.Length) {
				whatRank = DB.items.trinketUpgradePriceTiers.Length-1;
			}
			price = DB.items.trinketUpgradePriceTiers[whatRank];
		}
		return price;
	}
	/// <summary>
	/// Upgrades the selected bag item or, when no bag slot is selected, the selected gear item. The
	/// cost is taken at the current rank before the rank rises. Crystals are subtracted
	/// unconditionally, so affordability is settled before this is called.
	/// </summary>
	void upgradeSelectedItem(){
		upgradeButtonFlash.color = new Color(1f,1f,1f,1f);
		PlaySound(4);
		PlaySound(3);
		itemID itemToUpgrade = itemID.empty;
		int itemRank = 0;
		if (selectedBagSlot > -1){
			itemToUpgrade = DB.inventory[selectedBagSlot].id;
			itemRank = DB.inventory[selectedBagSlot].rank;
			DB.crystals -= calculateUpgradePrice((int)itemToUpgrade, itemRank);
			DB.inventory[selectedBagSlot].rank += 1;
			updateInventory();
			upgradeParticleTran.position = inventoryIcons[selectedBagSlot].transform.position + new Vector3(0f,0f,-1f);
			upgradeParticle.Play();
		} else if (selectedGearSlot > -1){
			int heroSelected = (int)DB.activeParty[selectedHeroSlot];
			itemToUpgrade = DB.heroes.heroes[heroSelected].equipment[selectedGearSlot].id;
			itemRank = DB.heroes.heroes[heroSelected].equipment[selectedGearSlot].rank;
			DB.crystals -= calculateUpgradePrice((int)itemToUpgrade, itemRank);
			DB.heroes.heroes[heroSelected].equipment[selectedGearSlot].rank += 1;
			// Stats are recompiled without comparison, so no buff or debuff glows appear after an
			// upgrade to equipped gear.
			updateStats(DB.compileStats(DB.activeParty[selectedHeroSlot]),false);
			updateGear();
			upgradeParticleTran.position = gearIcons[selectedGearSlot].transform.position + new Vector3(0f,0f,-1f);
			upgradeParticle.Play();
		}
		// Shows the description at the raised rank. If neither slot was selected, it is still
		// called with itemID.empty and rank 1.
		updateDescription((int)itemToUpgrade, itemRank+1, -1);
	}
	/// <summary>
	/// Loads core skill icons from Resources under AbilityIcons. The third icon shows the locked
	/// sprite until at least one talent point is spent. activeBlackout[0] covers the second skill
	/// at zero points and activeBlackout[1] covers the third at exactly one point, so at two points
	/// neither is shown.
	/// </summary>
	void updateActiveSkills(){
		int heroSelected = (int)DB.activeParty[selectedHeroSlot];
		string iconName = DB.heroes.heroes[heroSelected].coreSkills[0].icon;
		activeSkillIcons[0].sprite = Resources.Load<Sprite>("AbilityIcons/"+iconName);
		iconName = DB.heroes.heroes[heroSelected].coreSkills[1].icon;
		activeSkillIcons[1].sprite = Resources.Load<Sprite>("AbilityIcons/"+iconName);
		if (DB.heroes.heroes[heroSelected].talentPoints == 0){
			activeBlackout[0].enabled = true;
		} else {
			activeBlackout[0].enabled = false;
		}
		if (DB.heroes.heroes[heroSelected].talentPoints >= 1){
			iconName = DB.heroes.heroes[heroSelected].coreSkills[2].icon;
			activeSkillIcons[2].sprite = Resources.Load<Sprite>("AbilityIcons/"+iconName);
		} else {
			activeSkillIcons[2].sprite = Resources.Load<Sprite>("AbilityIcons/locked");
		}
		if (DB.heroes.heroes[heroSelected].talentPoints == 1){
			activeBlackout[1].enabled = true;
		} else {
			activeBlackout[1].enabled = false;
		}
	}
	/// <summary>
	/// Covers every talent that is not active with its blackout. The fixed count of 20 requires
	/// both the hero's talents and talentBlackout to hold at least 20 entries.
	/// </summary>
	void updatePassiveSkills(){
		int heroSelected = (int)DB.activeParty[selectedHeroSlot];
		for (int i = 0; i < 20; i++){
			if (DB.heroes.heroes[heroSelected].talents[i].active){
				talentBlackout[i].enabled = false;
			} else {
				talentBlackout[i].enabled = true;
			}
		}
	}
	/// <summary>
	/// The price is read before talentPoints is incremented, so the player pays for the skill being
	/// learned. For example, at 0 points skillPrices[0] is charged and the count becomes 1. It then
	/// refreshes the icons and hides the learn and price sliders.
	/// </summary>
	void unlockNextActive(){
		int heroSelected = (int)DB.activeParty[selectedHeroSlot];
		PlaySound(4);
		int price = calculateSkillPrice(heroSelected);
		DB.skillPoints -= price;
		DB.heroes.heroes[heroSelected].talentPoints++;
		// At two points all active skills are learned. The selection glow is moved off screen and
		// input is ignored for half a second, so the same click does not trigger anything else.
		if (DB.heroes.heroes[heroSelected].talentPoints == 2){
			itemSelectGlow.position = new Vector3(-100f,0f,0f);
			deadenInput = 0.5f;
		}
		updateActiveSkills();
		UISliders[18].show = false;
		UISliders[19].show = false;
		learnActiveFlash.color = new Color(1f,1f,1f,1f);
	}
}
