/// <summary>
/// Arrow aliases Eradicator; the default is Eradicator, not None, which is 6.
/// </summary>
public enum CharacterType
{
    Eradicator,
    Slasher,
    Gunslinger,
    Spark,
    Lightfist,
    Corrupted,
    None,
    Arrow = Eradicator
}
