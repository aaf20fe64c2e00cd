/// <summary>
/// The two currencies: cells and DNA.
/// </summary>
public enum CurrencyType
{
    Cells,
    Dna
}
