/// <summary>
/// Item categories; Database leaves cache items out of every random item pick.
/// </summary>
public enum ItemType
{
    weapon,
    armor,
    helmet,
    boots,
    trinket,
    cache,
    bow,
    staff
}
