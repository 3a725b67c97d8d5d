/// <summary>
/// Outcome of a paid service (livery, horn, crane, repair, multiplayer fee) or of a gameplay
/// step reported back to its caller. OutOfMoney is the server's refusal of the charge; Error is a
/// call that could not be made or did not get through.
/// </summary>
public enum TransactionResult
{
    Success,
    OutOfMoney,
    Error,
}
