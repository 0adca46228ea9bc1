/*
 * Runs the main menu's talent and party screens: it learns and unlearns a hero's talents against
 * the skill-point and gold balances in DB, hires heroes, and edits the four-slot DB.activeParty
 * array. Each party edit redraws the local portraits in slot 0 with updatePortraits and sends the
 * same party frame to other players through the sendPartyFrame RPC. That RPC places each remote
 * sender in a portrait slot ordered by player ID. Party edits keep heroes packed toward slot 0 by
 * shifting later slots left over empty ones, and pull selectedHeroSlot back when it lands on a
 * gap.
 */
using UnityEngine;

public partial class MainMenu : Photon.MonoBehaviour
{
    #region Methods

    /// <summary>
    /// Spends skill points to turn on the talent at selectedPassive for the hero in the selected
    /// party slot. The price is computed before talentPoints is incremented. Because unlearnTalent
    /// decrements first and then prices, both methods price a given point at the same talentPoints
    /// count.
    /// </summary>
    void learnTalent()
    {
        int heroNo = (int)DB.activeParty[selectedHeroSlot];
        PlaySound(4);
        int talentPrice = calculateSkillPrice(heroNo);
        DB.skillPoints -= talentPrice; // charge the player the talent cost
        DB.heroes.heroes[heroNo].talentPoints++;
        DB.heroes.heroes[heroNo].talents[selectedPassive].active = true;
        updatePassiveSkills();

        // The particle is placed at the icon of the talent just learned, so selectedPassive can
        // only be reset to -1 after this line.
        upgradeParticleTran.position = talentIcons[selectedPassive].transform.position + new Vector3(0, 0, -1);
        upgradeParticle.Play();

        selectedPassive = -1;
        // Moving the selection glow to x = -100 takes it away from the icons without disabling it.
        itemSelectGlow.position = new Vector3(-100, 0, 0);
        updateDescription((int)itemID.empty, 0, -1); // clears the description panel

        descriptionTitle.text = "天赋已学习!";
        learnTalentFlash.color = new Color(1, 1, 1, 1);

        // The stats panel is rebuilt from DB.compileStats after the talent flag has changed.
        updateStats(DB.compileStats(DB.activeParty[selectedHeroSlot]), false);
    }
    /// <summary>
    /// Reverses learnTalent. Decrementing talentPoints before pricing means the refund is computed
    /// at the count learnTalent charged for that point. On top of that, the flat
    /// DB.talentRefundPrice is taken from gold.
    /// </summary>
    void unlearnTalent()
    {
        int heroNo = (int)DB.activeParty[selectedHeroSlot];
        PlaySound(5);
        DB.heroes.heroes[heroNo].talentPoints--;
        int talentPrice = calculateSkillPrice(heroNo);
        DB.skillPoints += talentPrice; // refund the talent cost
        DB.gold -= DB.talentRefundPrice;
        DB.heroes.heroes[heroNo].talents[selectedPassive].active = false;
        updatePassiveSkills();

        selectedPassive = -1;
        itemSelectGlow.position = new Vector3(-100, 0, 0);
        updateDescription((int)itemID.empty, 0, -1); // clears the description panel

        descriptionTitle.text = "天赋已遗忘";
        descriptionBody.text = string.Empty;
        trinketDetailsField.text = string.Empty;
        // The visible body and trinket text are cleared and descriptionBodyHead is zeroed before
        // descriptionBodyTarget is assigned, so no earlier text stays alongside the refund
        // message.
        trinketDetailsTarget = string.Empty;
        descriptionBodyHead = 0;

        descriptionBodyTarget = "技能点数已退还.";
        unlearnTalentFlash.color = new Color(1, 1, 1, 1);

        updateStats(DB.compileStats(DB.activeParty[selectedHeroSlot]), false);
    }
    /// <summary>
    /// Opens the party editor at initialSlot unless partyChangesLocked is set, in which case only
    /// error 3 and its message are shown. The tutorial step 103 check runs first, so the dialog
    /// advances to step 104 even when the party is locked.
    /// </summary>
    void openPartySelect(int initialSlot)
    {
        if (DB.tutorialProgress == 103 && tutorialDialog != null)
        {
            tutorialDialog.changeString(DB.tutorialStrings[18]);
            tutorialDialog.show = true;
            DB.tutorialProgress = 104;

            menuMode = -1;
            tutorialFinger.active = false;
            squelchTutorialInput = true;
        }
        if (!partyChangesLocked)
        {

            // ready is cleared before the broadcast so other players receive this player as not
            // ready while the party is edited. The same frame is then drawn locally in portrait
            // slot 0.
            ready = false;
            photonView.RPC("sendPartyFrame", PhotonTargets.Others, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
            updatePortraits(0, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
            deadenInput = 0.5f;
            menuState = "partySelect";
            UISliders[0].show = false;
            UISliders[1].show = false;
            UISliders[2].show = false;
            UISliders[3].show = false;
            UISliders[4].show = true;
            UISliders[4].show2 = true;
            UISliders[4].myTransform.position = new Vector3(UISliders[4].showPosition2.x, UISliders[4].myTransform.position.y, UISliders[4].myTransform.position.z);
            UISliders[12].show = true;
            UISliders[22].show = true;

            // When the chosen slot holds no hero, the hero carousel snaps to x = 0 and hero 0 is
            // highlighted before selectHero runs. Otherwise both keep their current values here.
            if (DB.activeParty[initialSlot] == heroID.empty)
            {
                partySliderSnapPosition = new Vector3(0, partySlider.localPosition.y, partySlider.localPosition.z);
                highlightedHero = 0;
            }
            selectHero(initialSlot);

        }
        else
        {
            showError = 3;
            errorText.text = "房主正在选择任务,队伍无法调整.";
        }
    }
    /// <summary>
    /// Hire price is chosen by how many heroes are already unlocked, clamped to the last entry of
    /// hirePrices. Example: with 3 unlocked and five prices, hirePrices[3] is returned. With 7
    /// unlocked, owned is clamped to 4 and hirePrices[4] is returned.
    /// </summary>
    int calculateHeroPrice()
    {
        int owned = 0;
        for (int i = 0; i < DB.heroes.heroes.Length; i++)
        {
            if (DB.heroes.heroes[i].unlocked)
            {
                owned++;
            }
        }
        if (owned >= DB.heroes.hirePrices.Length) owned = DB.heroes.hirePrices.Length - 1;
        return DB.heroes.hirePrices[owned];
    }
    /// <summary>
    /// Clears the selected slot, then closes the gap with one left-shifting pass over slots 0 to 2.
    /// In a party that was packed beforehand, one pass handles the single gap this creates:
    /// [A,B,C,D] with slot 1 emptied becomes [A,_,C,D], then [A,C,D,_].
    /// </summary>
    void emptyPartySlot()
    {
        PlaySound(0);
        DB.activeParty[selectedHeroSlot] = heroID.empty;
        if (DB.activeParty[0] == heroID.empty)
        {
            DB.activeParty[0] = DB.activeParty[1];
            DB.activeParty[1] = DB.activeParty[2];
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        if (DB.activeParty[1] == heroID.empty)
        {
            DB.activeParty[1] = DB.activeParty[2];
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        if (DB.activeParty[2] == heroID.empty)
        {
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        updatePortraits(0, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
        // If a hero shifted into the selected slot, it becomes the highlighted hero and the
        // carousel snaps to highlightedHero * -2.3, so hero 2 gives x = -4.6. Otherwise
        // UISliders[24] is hidden and UISliders[23] shown.
        if (DB.activeParty[selectedHeroSlot] != heroID.empty)
        {
            highlightedHero = (int)DB.activeParty[selectedHeroSlot];
            updateHeroDescription(highlightedHero);
            partySliderSnapPosition = new Vector3(highlightedHero * -2.3f, partySlider.localPosition.y, partySlider.localPosition.z);
        }
        else
        {
            UISliders[24].show = false;
            UISliders[23].show = true;
        }
        photonView.RPC("sendPartyFrame", PhotonTargets.Others, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
    }
    /// <summary>
    /// Puts highlightedHero in the selected slot. If that hero already sat in another slot, that
    /// slot receives the selected slot's previous occupant, so the two swap. Example: [A,B,C,_]
    /// with slot 3 selected and A highlighted gives [_,B,C,A].
    /// </summary>
    void fillPartySlot()
    {
        PlaySound(0);
        heroID previousHero = DB.activeParty[selectedHeroSlot];
        DB.activeParty[selectedHeroSlot] = (heroID)highlightedHero;
        for (int i = 0; i < 4; i++)
        {
            if ((int)DB.activeParty[i] == highlightedHero && i != selectedHeroSlot)
            {
                DB.activeParty[i] = previousHero;
            }
        }
        UISliders[24].show = true;
        UISliders[23].show = false;

        // The packing pass runs three times because one pass can leave a gap at slot 0: [_,_,C,D]
        // becomes [_,C,D,_] after the first pass and [C,D,_,_] after the second.
        if (DB.activeParty[0] == heroID.empty)
        {
            DB.activeParty[0] = DB.activeParty[1];
            DB.activeParty[1] = DB.activeParty[2];
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        if (DB.activeParty[1] == heroID.empty)
        {
            DB.activeParty[1] = DB.activeParty[2];
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        if (DB.activeParty[2] == heroID.empty)
        {
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }

        // After each pass, selectedHeroSlot steps back if it now points at an empty slot, and the
        // chaser lights follow it. Continuing the swap example, [_,B,C,A] packs to [B,C,A,_] and
        // selectedHeroSlot moves from 3 to 2.
        if (DB.activeParty[selectedHeroSlot] == heroID.empty)
        {
            selectedHeroSlot--;
            chaserLightsRend[0].enabled = true;
            chaserLights.localScale = new Vector3(0.310f, 0.310f, 0.310f);
            chaserLights.position = heroSlotPositions[selectedHeroSlot].position + new Vector3(0, 0, -.2f);
        }
        if (DB.activeParty[0] == heroID.empty)
        {
            DB.activeParty[0] = DB.activeParty[1];
            DB.activeParty[1] = DB.activeParty[2];
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        if (DB.activeParty[1] == heroID.empty)
        {
            DB.activeParty[1] = DB.activeParty[2];
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        if (DB.activeParty[2] == heroID.empty)
        {
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }

        if (DB.activeParty[selectedHeroSlot] == heroID.empty)
        {
            selectedHeroSlot--;
            chaserLightsRend[0].enabled = true;
            chaserLights.localScale = new Vector3(0.310f, 0.310f, 0.310f);
            chaserLights.position = heroSlotPositions[selectedHeroSlot].position + new Vector3(0, 0, -.2f);
        }
        if (DB.activeParty[0] == heroID.empty)
        {
            DB.activeParty[0] = DB.activeParty[1];
            DB.activeParty[1] = DB.activeParty[2];
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        if (DB.activeParty[1] == heroID.empty)
        {
            DB.activeParty[1] = DB.activeParty[2];
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }
        if (DB.activeParty[2] == heroID.empty)
        {
            DB.activeParty[2] = DB.activeParty[3];
            DB.activeParty[3] = heroID.empty;
        }

        if (DB.activeParty[selectedHeroSlot] == heroID.empty)
        {
            selectedHeroSlot--;
            chaserLightsRend[0].enabled = true;
            chaserLights.localScale = new Vector3(0.310f, 0.310f, 0.310f);
            chaserLights.position = heroSlotPositions[selectedHeroSlot].position + new Vector3(0, 0, -.2f);
        }

        // Once the party is packed, an empty slot 1 means only one hero remains, and UISliders[24]
        // is hidden in that case.
        if (DB.activeParty[1] == heroID.empty)
        {
            UISliders[24].show = false;
        }

        updatePortraits(0, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
        photonView.RPC("sendPartyFrame", PhotonTargets.Others, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
    }
    /// <summary>
    /// Gold is charged before the hero is unlocked. Unlocking first would make calculateHeroPrice
    /// count the new hero and charge the next entry of hirePrices.
    /// </summary>
    void hire()
    {
        PlaySound(3);
        DB.gold -= calculateHeroPrice();
        DB.heroes.heroes[highlightedHero].unlocked = true;
        UISliders[25].show = false;
        UISliders[23].show = true;
        priceDisplay.show = false;
    }
    #endregion
    #region RPCMethods
    /// <summary>
    /// portraitSlot starts at 1 because slot 0 is the local player. It rises once for each
    /// non-local player whose ID is below the sender's. Example: with local ID 2 and remote IDs 1
    /// and 3, a frame from player 1 goes to slot 1 and a frame from player 3 goes to slot 2.
    /// </summary>
    [PunRPC]
    void sendPartyFrame(int portrait1, int portrait2, int portrait3, int portrait4, string playerName, int level, int playerID, bool readyState, bool areWeMaster)
    {
        int portraitSlot = 1;
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (PhotonNetwork.playerList[i].ID < playerID && PhotonNetwork.playerList[i] != PhotonNetwork.player)
            {
                portraitSlot++;
            }
        }

        updatePortraits(portraitSlot, portrait1, portrait2, portrait3, portrait4, playerName, level, areWeMaster, readyState);
    }

    #endregion

    #region PhotonCallBack
    /// <summary>
    /// When a player joins, the local frame is resent to every other player, which includes the
    /// newcomer.
    /// </summary>
    public void OnPhotonPlayerConnected()
    {
        photonView.RPC("sendPartyFrame", PhotonTargets.Others, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
    }

    /// <summary>
    /// On a disconnect the local frame is resent and portrait slot 0 is redrawn.
    /// </summary>
    public void OnPhotonPlayerDisconnected()
    {
        photonView.RPC("sendPartyFrame", PhotonTargets.Others, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.player.ID, ready, PhotonNetwork.isMasterClient);
        updatePortraits(0, (int)DB.activeParty[0], (int)DB.activeParty[1], (int)DB.activeParty[2], (int)DB.activeParty[3], DB.playerName, DB.level, PhotonNetwork.isMasterClient, ready);
    }


    #endregion

    #region AssistanceFunctions
    /// <summary>
    /// Rounds to a whole number when toInt is true. Otherwise it keeps one decimal by scaling by
    /// 10, rounding and scaling back: 3.46 becomes 34.6, then 35, then "3.5". Mathf.Round takes
    /// halves to the even neighbour, so 0.25 becomes 2.5, then 2, then "0.2".
    /// </summary>
    string roundStat(float incomingValue, bool toInt)
    {
        if (toInt)
        {
            incomingValue = Mathf.Round(incomingValue);
        }
        else
        {
            incomingValue *= 10f;
            incomingValue = Mathf.Round(incomingValue);
            incomingValue /= 10f;
        }
        return incomingValue.ToString();
    }

    #endregion

    #region Structure
    /// <summary>
    /// [System.Serializable] lets Unity store and edit these nested data holders in the inspector
    /// wherever the menu declares fields of their type.
    /// </summary>
    [System.Serializable]
    public class StatSlot
    {
        public bool underGlowActive;
        public SpriteRenderer underGlow;
        public Transform myTransform;
        public Renderer myTextRend;
        public TextMesh myText;
        public SpriteRenderer myIcon;
        public SpriteRenderer myLine;
        public int whichStat;
        public bool active;
    }
    [System.Serializable]
    public class StatDefinition
    {
        public Sprite mySprite;
        public string name;
        public string description;
    }
    [System.Serializable]
    public class PartyDisplay
    {
        public SpriteRenderer[] portraits;
        public SpriteRenderer readyMark;
        public TextMesh playerName;
        public TextMesh playerLevel;
    }
    #endregion
}
