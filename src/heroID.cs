/// <summary>
/// Twelve heroes numbered 0–11, plus empty numbered 999.
/// </summary>
public enum heroID
{
    Cedric = 0,
    Mint = 1,
    Brom = 2,
    Lyra = 3,
    Tess = 4,
    Orin = 5,
    Vale = 6,
    Nyx = 7,
    Garrick = 8,
    Elara = 9,
    Rook = 10,
    Cyrus = 11,
    empty = 999
}
