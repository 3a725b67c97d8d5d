using System;

/// <summary>
/// Reply of the TollPayment CloudScript, read with JsonUtility: whether the toll was paid, the
/// player's money after it, and the reason when it was not.
/// </summary>
[Serializable]
public class TollPaymentResult
{
    public bool isSuccess;
    public int currentMoney;
    public string errorMessage;
}
