/// <summary>
/// The two currencies: money (the player's cash) and gold. Title data gives transaction and
/// reward currencies as these integer values, so the order must not change.
/// </summary>
public enum CurrencyType
{
    money,
    gold,
}
