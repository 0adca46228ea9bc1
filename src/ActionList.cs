/// <summary>
/// Holds an actor's actions; specials and startAction pick entries by index.
/// </summary>
[System.Serializable]
public class ActionList
{
    public ActionData[] actionList = new ActionData[0];
}
