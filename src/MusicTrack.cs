/// <summary>
/// A music track's path together with its volume adjustment value.
/// </summary>
[System.Serializable]
public class MusicTrack
{
    public string thePath;
    public float volumeAdjust;
}
