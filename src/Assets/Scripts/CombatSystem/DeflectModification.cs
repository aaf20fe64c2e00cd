/// <summary>
/// Whether a deflect changes what it hits: None or Modify.
/// </summary>
public enum DeflectModification
{
    None,
    Modify
}
