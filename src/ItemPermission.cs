/// <summary>
/// Serializable set of item types, one entry of a hero's permissions.
/// </summary>
[System.Serializable]
public class ItemPermission
{
    public ItemType[] itemTypes;
}
