/// <summary>
/// The five states an actor can be in, from idle to dead.
/// </summary>
public enum ActorState
{
    idle,
    moving,
    attacking,
    specialAction,
    dead
}
