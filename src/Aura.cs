/// <summary>
/// A serializable pair of a stack count and a time value.
/// </summary>
[System.Serializable]
public class Aura
{
    public int stacks;
    public float time;
}
