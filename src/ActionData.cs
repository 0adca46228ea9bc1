using UnityEngine;

// One special action (a hero's core skill, or an enemy's ability).
[System.Serializable]
public class ActionData
{
    public int charges = 1;
    public int maxCharges = 1;
    public Vector2 cooldown;            // x = seconds until one charge comes back
    public float recharge;              // counts up to cooldown.x
    public bool requiresTarget;
    public bool requiresMelee;
    public int auraPreventsUsage = -1;  // no use on a target that carries this aura
    public float castTime = .5f;        // seconds in ActorState.specialAction
    public float damage;                // x weaponPower x (1 + abilityPower)
    public float heal;                  // x weaponPower x (1 + abilityPower) x (1 + bonusHealing)
    public float radius;                // 0: the target only; > 0: everyone of that side within radius
    public int aura = -1;               // aura given to those hit (or healed, or to oneself)
    public int auraStacks = 1;
    public float auraTime;
    public int summons;                 // minions called from myMinions
    public bool callAdds;               // enemies: call in their EnemyData.adds
    public bool swapIcons;              // switch activeIconSet
    public float dim;                   // seconds the background dims
    public float suppress;              // seconds of slow motion
}
