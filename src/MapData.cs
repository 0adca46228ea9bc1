/// <summary>
/// A battle map entry: its quest pin, map resource path and music track.
/// </summary>
[System.Serializable]
public class MapData
{
    public int questPin;
    public string mapPath;
    public int musicTrack;
}
