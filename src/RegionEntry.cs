/// <summary>
/// Serializable pair of a Photon cloud region code and its name.
/// </summary>
[System.Serializable]
public class RegionEntry
{
    public CloudRegionCode theRegion;
    public string theName;
}
