/*
 * Runs one battlefield unit each frame: Initialize loads stats, and spawnCommand brings a pooled
 * non-hero back from its parking spot at x = -100. Update ticks timers, auras, regeneration and
 * action charges, then either finishes a cast, walks to a move point, or finds, approaches and
 * hits a target. Specials start through the startAction RPC (enemies call it themselves on the
 * master) and take effect in finishAction once castTime has run out. All actors share the static
 * MotherBrain that Brain() finds lazily. Much of the code reads brain directly, so Brain() must
 * have run first; Update calls it before doing anything else.
 */
using UnityEngine;

// A hero, an enemy or a hero's minion on the battlefield.
public class Actor : Photon.MonoBehaviour
{
    /// <summary>
    /// Indices into auras. The array is allocated with auraCount entries, so every aura index,
    /// including ActionData.aura and auraPreventsUsage, must be below auraCount.
    /// </summary>
    public const int stun = 0, shield = 1, haste = 2, silence = 68, auraCount = 69;

    // WHO
    public heroID heroType = heroID.empty;
    public enemyID enemyType;
    public bool isHero;
    public bool isHeroMinion;
    public bool isBoss;
    public bool AI;
    public bool controllable;
    public bool canTargetEnemies = true;
    public bool canTargetAllies;        // support heroes: they heal the allies they target
    public int myPlayerID;

    // STATE
    public bool inUse;
    public bool activePull;
    public bool endingSequence;
    public StatPack stats = new StatPack();
    public float health;
    public ActorState myState;
    public Actor myTarget;
    public Actor queuedTarget;
    public int queuedSpecial = -1;
    public float suppressTime;
    public float dimBackground;
    /// <summary>
    /// Awake fills this with one Aura per index; spawnCommand zeroes every stack count.
    /// </summary>
    public Aura[] auras;

    // FIGHTING
    public float attackRange = 1.2f;     // melee reach is scaled by considerMeleeSize
    public bool melee = true;
    public float attackTime = 1.5f;      // seconds between hits, divided by haste
    public float walkSpeed = 3.5f;       // raised by moveSpeed
    public float size = 1f;

    // SPECIALS
    public int coreSkillsAvailable;
    public int[] specials = new int[0];
    public ActionList actionList = new ActionList();
    public MinionGroup[] myMinions = new MinionGroup[0];
    public int activeIconSet;

    // LOOKS
    public Transform myTransform;
    public SpriteRenderer body;
    public BoxCollider myCollider;
    public Sprite myPartyFramePortrait;
    public Sprite[] abilityIcons = new Sprite[3];
    public Sprite[] abilityIcons2 = new Sprite[3];
    public HealthBar myHealthBar;
    public AudioClip hitSound;

    /// <summary>
    /// Static, so every actor uses the same brain. It is set only by Brain(), and the methods that
    /// use brain directly depend on that call having already happened.
    /// </summary>
    public static MotherBrain brain;
    /// <summary>
    /// Static round-robin index into brain.deathEffects, shared by all actors so consecutive deaths
    /// use different effects.
    /// </summary>
    static int nextDeathEffect;

    Vector3 destination;
    bool moving;
    /// <summary>
    /// True when a target came from a command or a queued target. Uncommanded ally targets are
    /// dropped at full health, and uncommanded healers pick again after each hit.
    /// </summary>
    bool commanded;
    float attackTimer;
    /// <summary>
    /// Counts down from the action's castTime; finishAction runs when it reaches zero.
    /// </summary>
    float actionTimer;
    /// <summary>
    /// -1 means no cast is in progress; otherwise it is an index into actionList.actionList.
    /// </summary>
    int currentAction = -1;
    float flashTime;

    /// <summary>
    /// Creates a fresh Aura at every index so other code can read stacks without checking for null.
    /// </summary>
    void Awake()
    {
        myTransform = transform;
        auras = new Aura[auraCount];
        for (int i = 0; i < auras.Length; i++)
        {
            auras[i] = new Aura();
        }
    }

    /// <summary>
    /// Caches the first MotherBrain found. If there is none, it returns null and searches again on
    /// the next call.
    /// </summary>
    static MotherBrain Brain()
    {
        if (brain == null)
        {
            MotherBrain[] found = FindObjectsOfType<MotherBrain>();
            brain = found.Length > 0 ? found[0] : null;
        }
        return brain;
    }

    public bool onHeroSide()
    {
        return isHero || isHeroMinion;
    }

    public bool alive()
    {
        // this != null uses Unity's overloaded equality, so a destroyed actor counts as dead.
        return this != null && inUse && health > 0f;
    }

    // stats: MotherBrain's '|'-joined order; talents: '|'-joined talent flags, the last = core skills
    // available (the level and the weapon change nothing here: the stats already hold them)
    public void Initialize(string statString, int theLevel, itemID theWeapon, string talents)
    {
        string[] s = statString.Split('|');
        // Missing or unparsable entries stay 0, and entries beyond the sixteenth are ignored. For
        // example, "10|0.5" gives weaponPower 10, abilityPower 0.5 and maxHealth 0, so health
        // starts at 0.
        float[] v = new float[16];
        for (int i = 0; i < v.Length && i < s.Length; i++)
        {
            float.TryParse(s[i], out v[i]);
        }
        stats = new StatPack();
        stats.weaponPower = v[0]; stats.abilityPower = v[1]; stats.armor = v[2]; stats.deflection = v[3];
        stats.critChance = v[4]; stats.critPower = v[5]; stats.haste = v[6]; stats.skillHaste = v[7];
        stats.regen = v[8]; stats.bonusHealing = v[9]; stats.noCooldownChance = v[10]; stats.lifeDrain = v[11];
        stats.moveSpeed = v[12]; stats.bonusXP = v[13]; stats.bonusGold = v[14]; stats.maxHealth = v[15];
        health = stats.maxHealth;

        // By default every special is available. With talents, the last field sets the count,
        // clamped to specials.Length: "x|2" with 3 specials gives 2, "x|9" gives 3, and an
        // unparsable field gives 0.
        coreSkillsAvailable = specials.Length;
        if (!string.IsNullOrEmpty(talents))
        {
            string[] t = talents.Split('|');
            int.TryParse(t[t.Length - 1], out coreSkillsAvailable);
            if (coreSkillsAvailable > specials.Length)
            {
                coreSkillsAvailable = specials.Length;
            }
        }

        // Heroes are live at once and belong to their Photon owner. Every other actor stays unused
        // and parked off the field until spawnCommand.
        if (isHero)
        {
            inUse = true;
            myPlayerID = photonView.owner.ID;
            controllable = photonView.isMine;
        }
        else
        {
            inUse = false;
            myTransform.position = new Vector3(-100f, 0f, 0f);
        }
    }

    // COMMANDS

    public void moveCommand(Vector3 where)
    {
        if (health <= 0f)
        {
            return;
        }
        // The order is flattened to height 0. Clearing both targets means Update walks to the
        // point without attacking on the way.
        destination = new Vector3(where.x, 0f, where.z);
        moving = true;
        myTarget = null;
        queuedTarget = null;
    }

    public void targetCommand(Actor who)
    {
        // Refuses a same-side target unless canTargetAllies is set, and an opposite-side target
        // unless canTargetEnemies is set.
        if (who == null || health <= 0f || (who.onHeroSide() == onHeroSide() ? !canTargetAllies : !canTargetEnemies))
        {
            return;
        }
        // While a cast is running, the target is only queued; finishAction applies it when the
        // cast ends.
        if (myState == ActorState.specialAction)
        {
            queuedTarget = who;
            return;
        }
        myTarget = who;
        commanded = true;
        moving = false;
    }

    /// <summary>
    /// Resets a pooled actor for reuse: full health, idle state, no cast, cleared auras, collider
    /// back on. A targetID of -1 leaves it without a target.
    /// </summary>
    public void spawnCommand(float posX, float posZ, float movePosX, float movePosZ, int spawnType, int targetID)
    {
        inUse = true;
        activePull = !isHeroMinion;
        health = stats.maxHealth;
        myState = ActorState.idle;
        currentAction = -1;
        attackTimer = 0f;
        for (int i = 0; i < auras.Length; i++)
        {
            auras[i].stacks = 0;
        }
        myCollider.enabled = true;
        myTransform.position = new Vector3(posX, 0f, posZ);
        myTarget = findActor(targetID);
        if (myTarget == this)
        {
            myTarget = null;
        }
        // Moves only when the move point is not (0, 0) and differs from the spawn point, so
        // passing 0, 0 means stay put.
        moving = (movePosX != 0f || movePosZ != 0f) && (movePosX != posX || movePosZ != posZ);
        destination = new Vector3(movePosX, 0f, movePosZ);
    }

    Actor findActor(int viewID)
    {
        // A linear search by Photon view ID; -1 skips the loop. Brain() in the loop condition
        // makes sure brain is set before brain.actorList is read.
        for (int i = 0; i < Brain().actorList.Length && viewID != -1; i++)
        {
            if (brain.actorList[i] != null && brain.actorList[i].photonView.viewID == viewID)
            {
                return brain.actorList[i];
            }
        }
        return null;
    }

    // SPECIALS

    [PunRPC]
    void startAction(int index)
    {
        // Runs on every client through the RPC. It does no charge check, so callers spend the
        // charge before sending it, and the index must be valid for actionList.
        ActionData a = actionList.actionList[index];
        currentAction = index;
        actionTimer = a.castTime;
        myState = ActorState.specialAction;
        if (a.dim > 0f)
        {
            dimBackground = a.dim;
        }
        if (a.suppress > 0f)
        {
            suppressTime = a.suppress;
        }
    }

    void finishAction()
    {
        ActionData a = actionList.actionList[currentAction];
        currentAction = -1;
        myState = ActorState.idle;
        // For example, weaponPower 10 and abilityPower 0.5 give a power of 15, so an action with
        // damage 2 deals 30 per hit before crits and mitigation.
        float power = stats.weaponPower * (1f + stats.abilityPower);

        if (a.damage > 0f)
        {
            // Area damage is centred on the target if it is a living enemy, otherwise on the
            // caster.
            Vector3 centre = myTarget != null && myTarget.onHeroSide() != onHeroSide() && myTarget.alive() ? myTarget.myTransform.position : myTransform.position;
            if (a.radius <= 0f)
            {
                if (myTarget != null && myTarget.alive() && myTarget.onHeroSide() != onHeroSide())
                {
                    hitWith(myTarget, a, power);
                }
            }
            else
            {
                // Hits every living opposite-side actor within radius of the centre.
                for (int i = 0; i < brain.actorList.Length; i++)
                {
                    Actor o = brain.actorList[i];
                    if (o != null && o.alive() && o.onHeroSide() != onHeroSide() && Vector3.Distance(o.myTransform.position, centre) <= a.radius)
                    {
                        hitWith(o, a, power);
                    }
                }
            }
        }
        if (a.heal > 0f)
        {
            float amount = power * a.heal * (1f + stats.bonusHealing);
            if (a.radius <= 0f)
            {
                // A single-target heal goes to the target if it is a living ally, otherwise to the
                // caster.
                Actor who = myTarget != null && myTarget.alive() && myTarget.onHeroSide() == onHeroSide() ? myTarget : this;
                who.receiveHeal(amount);
                giveAura(who, a);
            }
            else
            {
                // Area heals are centred on the caster, not on the target.
                for (int i = 0; i < brain.actorList.Length; i++)
                {
                    Actor o = brain.actorList[i];
                    if (o != null && o.alive() && o.onHeroSide() == onHeroSide() && Vector3.Distance(o.myTransform.position, myTransform.position) <= a.radius)
                    {
                        o.receiveHeal(amount);
                        giveAura(o, a);
                    }
                }
            }
        }
        // An action with neither damage nor heal puts its aura on the caster.
        if (a.damage <= 0f && a.heal <= 0f)
        {
            giveAura(this, a);
        }
        if (a.summons > 0)
        {
            summon(a.summons);
        }
        // Only the master spawns adds, so each add is created once rather than on every client.
        if (a.callAdds && PhotonNetwork.isMasterClient)
        {
            enemyID[] adds = brain.DB.enemies.enemies[(int)enemyType].adds;
            for (int i = 0; i < adds.Length; i++)
            {
                brain.addSpawn(adds[i], Random.Range(0, 2) == 1, new Vector3(-1f, -1f, -1f));
            }
        }
        if (a.swapIcons)
        {
            // Toggles between icon sets 0 and 1.
            activeIconSet = 1 - activeIconSet;
            brain.updateAbilityIcons();
        }
        // A target queued by targetCommand during the cast becomes the commanded target.
        if (queuedTarget != null)
        {
            myTarget = queuedTarget;
            commanded = true;
            queuedTarget = null;
        }
    }

    void hitWith(Actor o, ActionData a, float power)
    {
        // A crit multiplies damage by 1.5 plus critPower, so critPower 0.5 doubles it. canDeflect
        // is false, so a special cannot be deflected, but armor and shield still reduce it.
        float dmg = power * a.damage;
        if (Random.Range(0f, 100f) < stats.critChance)
        {
            dmg *= 1.5f + stats.critPower;
            brain.bloomPercentage = .5f;
        }
        o.takeDamage(dmg, this, false);
        giveAura(o, a);
    }

    /// <summary>
    /// Stacks add up, but the timer is reset to auraTime rather than extended.
    /// </summary>
    static void giveAura(Actor who, ActionData a)
    {
        if (a.aura >= 0)
        {
            who.auras[a.aura].stacks += a.auraStacks;
            who.auras[a.aura].time = a.auraTime;
        }
    }

    /// <summary>
    /// Walks the pools in order and takes unused minions until count are found; if too few are
    /// free, fewer appear. Each is placed 1.2 to the right, with z offsets of +1, -1, +2, -2 for
    /// the 1st to 4th.
    /// </summary>
    void summon(int count)
    {
        int n = 0;
        for (int m = 0; m < myMinions.Length; m++)
        {
            for (int j = 0; j < myMinions[m].pool.Length && n < count; j++)
            {
                Actor minion = myMinions[m].pool[j];
                if (minion != null && !minion.inUse)
                {
                    float x = myTransform.position.x + 1.2f;
                    float z = myTransform.position.z + (n % 2 == 0 ? 1f : -1f) * (1 + n / 2);
                    brain.summonMinion(minion.photonView.viewID, x, z, (int)SpawnType.spirit);
                    n++;
                }
            }
        }
    }

    // enemies with specials use them on their own (master only)
    void AISpecials()
    {
        // Runs only on the master, and a silence aura stops all specials.
        if (!PhotonNetwork.isMasterClient || auras[silence].stacks > 0)
        {
            return;
        }
        // The first usable special in specials order is used, at most one per frame.
        for (int k = 0; k < specials.Length; k++)
        {
            ActionData a = actionList.actionList[specials[k]];
            if (a.charges > 0 && usable(a))
            {
                a.charges -= 1;
                photonView.RPC("startAction", PhotonTargets.All, specials[k]);
                return;
            }
        }
    }

    bool usable(ActionData a)
    {
        // Without a target, only actions that need neither a target nor melee range can be used.
        if (myTarget == null)
        {
            return !a.requiresTarget && !a.requiresMelee;
        }
        // Melee actions need the target within 3.5 times the actors' average size.
        if (a.requiresMelee && Vector3.Distance(myTarget.myTransform.position, myTransform.position) > 3.5f * considerMeleeSize(myTarget))
        {
            return false;
        }
        return a.auraPreventsUsage == -1 || myTarget.auras[a.auraPreventsUsage].stacks <= 0;
    }

    // HEALTH

    public void takeDamage(float amount, Actor source, bool canDeflect)
    {
        // Damage is ignored while dead or during the ending sequence.
        if (!alive() || endingSequence)
        {
            return;
        }
        // Deflection is a percent chance that cancels the hit completely and plays the next effect
        // in the shared rotation.
        if (canDeflect && Random.Range(0f, 100f) < stats.deflection)
        {
            Effect[] fx = brain.deflectEffects;
            if (fx.Length > 0)
            {
                fx[brain.nextDeflectEffect].Play(myTransform.position + new Vector3(0f, 1f, 0f), null, 1f);
                brain.nextDeflectEffect = (brain.nextDeflectEffect + 1) % fx.Length;
            }
            return;
        }
        // With armor 100, damage is multiplied by 100 / 200 and so halved; negative armor counts
        // as 0. A shield halves it again, so 100 damage against armor 100 with a shield leaves 25.
        amount *= 100f / (100f + Mathf.Max(stats.armor, 0f));
        if (auras[shield].stacks > 0)
        {
            amount *= .5f;
        }
        health -= amount;
        // An idle, stationary non-AI actor turns on whoever hit it, unless proximity aggro is
        // disabled or it cannot target enemies.
        if (myTarget == null && !moving && !AI && source != null && !brain.proximityAggroDisabled && canTargetEnemies)
        {
            myTarget = source;
        }
        if (myHealthBar != null)
        {
            myHealthBar.show();
        }
        // Life drain heals the attacker by a share of the damage after mitigation.
        if (source != null && source.stats.lifeDrain > 0f)
        {
            source.receiveHeal(amount * source.stats.lifeDrain);
        }
        if (brain.speakers.Length > 0)
        {
            brain.PlaySound(hitSound, .6f, Random.Range(.9f, 1.1f));
        }
        if (health <= 0f)
        {
            die();
        }
    }

    public void receiveHeal(float amount)
    {
        if (alive())
        {
            health = Mathf.Min(health + amount, stats.maxHealth);
        }
    }

    void die()
    {
        // Non-heroes go back to the pool and are parked off the field. Heroes stay in use at 0
        // health, and Update only keeps their timers running.
        health = 0f;
        myState = ActorState.dead;
        myTarget = null;
        queuedTarget = null;
        queuedSpecial = -1;
        moving = false;
        currentAction = -1;
        Effect[] fx = brain.deathEffects;
        if (fx.Length > 0)
        {
            fx[nextDeathEffect].Play(myTransform.position, null, size);
            nextDeathEffect = (nextDeathEffect + 1) % fx.Length;
        }
        myCollider.enabled = false;
        if (!isHero)
        {
            inUse = false;
            activePull = false;
            myTransform.position = new Vector3(-100f, 0f, 0f);
        }
    }

    // FRAME

    void Update()
    {
        if (!inUse || Brain() == null)
        {
            return;
        }
        float dt = Time.deltaTime;
        // Suppression and flash count down in unscaled time, so they still run out during slow
        // motion.
        if (suppressTime > 0f)
        {
            suppressTime -= Time.unscaledDeltaTime;
        }
        if (dimBackground > 0f)
        {
            dimBackground -= dt;
        }
        if (flashTime > 0f)
        {
            flashTime -= Time.unscaledDeltaTime;
            if (body != null)
            {
                body.color = flashTime > 0f ? new Color(1f, 1f, .6f, 1f) : new Color(1f, 1f, 1f, 1f);
            }
        }
        // An aura's timer runs only while it has stacks; when the timer runs out, all of its
        // stacks are cleared at once.
        for (int i = 0; i < auras.Length; i++)
        {
            if (auras[i].stacks > 0)
            {
                auras[i].time -= dt;
                if (auras[i].time <= 0f)
                {
                    auras[i].stacks = 0;
                }
            }
        }
        // Dead actors keep ticking their timers and auras but nothing else.
        if (health <= 0f)
        {
            return;
        }

        health = Mathf.Min(health + stats.regen * dt, stats.maxHealth);

        for (int i = 0; i < actionList.actionList.Length; i++)
        {
            ActionData a = actionList.actionList[i];
            if (a.charges < a.maxCharges)
            {
                // For example, cooldown.x 10 with skillHaste 0.25 returns a charge every 8
                // seconds. At most one charge returns per frame, and any leftover time is dropped.
                a.recharge += dt * (1f + stats.skillHaste);
                if (a.recharge >= a.cooldown.x)
                {
                    a.charges += 1;
                    a.recharge = 0f;
                }
            }
        }

        // A cast blocks moving and attacking. Stun is checked after this, so it does not interrupt
        // a cast already under way.
        if (myState == ActorState.specialAction)
        {
            actionTimer -= dt;
            if (actionTimer <= 0f)
            {
                finishAction();
            }
            return;
        }
        if (auras[stun].stacks > 0)
        {
            return;
        }

        // Drops the target if it has died, if it is the actor itself without ally targeting, or if
        // it is an uncommanded ally at full health.
        if (myTarget != null && (!myTarget.alive() || myTarget == this && !canTargetAllies
            || !commanded && myTarget.onHeroSide() == onHeroSide() && myTarget.health >= myTarget.stats.maxHealth))
        {
            myTarget = null;
        }

        // A move order comes before any attacking.
        if (moving)
        {
            myState = ActorState.moving;
            if (walk(destination, 0f))
            {
                moving = false;
                myState = ActorState.idle;
            }
            return;
        }
        if (endingSequence)
        {
            myState = ActorState.idle;
            return;
        }

        // Only an actor without a target searches, and the search result counts as uncommanded.
        if (myTarget == null)
        {
            commanded = false;
            findTarget();
        }
        if (myTarget == null)
        {
            myState = ActorState.idle;
        }
        else
        {
            // A target that is the actor itself needs no walking. Otherwise the actor walks until
            // it is within reach of the target.
            if (myTarget != this && !walk(myTarget.myTransform.position, reach(myTarget)))
            {
                myState = ActorState.moving;
            }
            else
            {
                // Closing to within the AI enemy's own reach makes that enemy switch its target to
                // this actor.
                if (myState != ActorState.attacking && myTarget.AI && myTarget.onHeroSide() != onHeroSide()
                    && Vector3.Distance(myTransform.position, myTarget.myTransform.position) <= myTarget.reach(this))
                {
                    myTarget.myTarget = this;   // closing in on an enemy draws it onto oneself
                }
                myState = ActorState.attacking;
                // For example, haste 0.2 plus 2 haste stacks gives a rate of 1.7, so an attackTime
                // of 1.5 means a hit about every 0.88 seconds.
                float rate = 1f + stats.haste + .25f * auras[haste].stacks;
                attackTimer += dt * rate;
                // While auto attacks are disabled, the timer keeps filling, and the hit lands on
                // the first frame they are allowed again.
                if (attackTimer >= attackTime && !brain.autoAttacksDisabled)
                {
                    attackTimer = 0f;
                    attack(myTarget);
                    if (canTargetAllies && !commanded)
                    {
                        myTarget = null;    // an uncommanded healer looks again for whoever needs it most
                    }
                }
            }
        }

        // This is reached only when Update did not return earlier, so a moving, stunned or casting
        // enemy does not start specials.
        if (AI && !isHeroMinion && specials.Length > 0)
        {
            AISpecials();
        }
    }

    // walks towards a point; true when within stopDistance
    bool walk(Vector3 where, float stopDistance)
    {
        Vector3 pos = myTransform.position;
        // Distance is measured on the ground plane only. The step is clamped so the actor stops
        // exactly at stopDistance; for example, at distance 1.25 with stopDistance 1.2 it moves
        // just 0.05.
        Vector3 to = new Vector3(where.x - pos.x, 0f, where.z - pos.z);
        float dist = Vector3.Distance(Vector3.zero, to);
        if (dist <= stopDistance)
        {
            return true;
        }
        float step = walkSpeed * (1f + stats.moveSpeed) * Time.deltaTime;
        if (step >= dist - stopDistance)
        {
            step = dist - stopDistance;
        }
        myTransform.position = pos + to * (step / dist);
        return dist - step <= stopDistance;
    }

    void attack(Actor who)
    {
        // A same-side target is healed if the actor may target allies, and is otherwise left
        // alone.
        if (who.onHeroSide() == onHeroSide())
        {
            if (canTargetAllies)
            {
                who.receiveHeal(stats.weaponPower * (1f + stats.bonusHealing));
            }
            return;
        }
        float dmg = stats.weaponPower;
        if (Random.Range(0f, 100f) < stats.critChance)
        {
            dmg *= 1.5f + stats.critPower;
        }
        // Ordinary attacks can be deflected, unlike specials.
        who.takeDamage(dmg, this, true);
    }

    // heroes: the most hurt ally (healers) or the nearest enemy near enough; AI: the nearest living
    // hero or minion (minions: the nearest enemy)
    void findTarget()
    {
        // Nothing is found when the actor list is missing, or when a non-AI actor has proximity
        // aggro disabled.
        if (brain.actorList == null || (!AI && brain.proximityAggroDisabled))
        {
            return;
        }
        float reach = brain.autoTargetRange + attackRange;
        // Starting at 1 means only hurt allies qualify, and the lowest health fraction within
        // reach wins.
        float best = 1f;
        for (int i = 0; i < brain.actorList.Length && canTargetAllies; i++)
        {
            Actor o = brain.actorList[i];
            if (o != null && o.alive() && o.onHeroSide() == onHeroSide() && o.health / o.stats.maxHealth < best
                && Vector3.Distance(o.myTransform.position, myTransform.position) <= reach)
            {
                best = o.health / o.stats.maxHealth;
                myTarget = o;
            }
        }
        // The enemy search runs only if no ally was picked. AI actors search at any distance,
        // everyone else only within autoTargetRange plus attackRange, and the nearest enemy wins.
        best = AI ? float.MaxValue : reach;
        for (int i = 0; i < brain.actorList.Length && canTargetEnemies && (myTarget == null || myTarget.onHeroSide() != onHeroSide()); i++)
        {
            Actor o = brain.actorList[i];
            if (o != null && o.alive() && o.onHeroSide() != onHeroSide() && Vector3.Distance(o.myTransform.position, myTransform.position) <= best)
            {
                best = Vector3.Distance(o.myTransform.position, myTransform.position);
                myTarget = o;
            }
        }
    }

    float reach(Actor other)
    {
        // Melee reach scales with the average size of the two actors: attackRange 1.2 with sizes 1
        // and 2 gives 1.8.
        return attackRange * (melee ? considerMeleeSize(other) : 1f);
    }

    public float considerMeleeSize(Actor other)
    {
        return other == null ? size : (size + other.size) * .5f;
    }

    // LOOKS

    public void flash()
    {
        flashTime = .2f;
        if (body != null)
        {
            body.color = new Color(1f, 1f, .6f, 1f);
        }
    }

    public void findHealthLinks()
    {
        // The health bar is created only once and linked back to this actor.
        if (myHealthBar == null)
        {
            GameObject go = (GameObject)Instantiate(Brain().healthbarPrefab);
            myHealthBar = go.GetComponent<HealthBar>();
            myHealthBar.linkedActor = this;
        }
    }

    public void netDestroy()
    {
        // Destroys pooled minions recursively first, then the health bar, then the actor's own
        // object.
        for (int m = 0; m < myMinions.Length; m++)
        {
            for (int j = 0; j < myMinions[m].pool.Length; j++)
            {
                if (myMinions[m].pool[j] != null)
                {
                    myMinions[m].pool[j].netDestroy();
                }
            }
        }
        if (myHealthBar != null)
        {
            Destroy(myHealthBar.gameObject);
        }
        Destroy(gameObject);
    }
}
