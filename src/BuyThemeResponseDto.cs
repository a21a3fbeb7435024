/*
 * Plain [Serializable] shapes for JSON exchanged with the game server: a theme purchase result, a
 * login's identity, and a coin purchase's request id, Facebook's payment answer and the server's
 * verdict. Each holds public fields only.
 */
using System;

[Serializable]
public class BuyThemeResponseDto
{
    public bool error;
    public string errorType;
    public string errorMessage;
    public int themeId;
    public int newBalance;
}

[Serializable]
public class LoginDto
{
    public int userId;
    public string fbUserId;
    public string firstName;
    public string lastName;
}

[Serializable]
public class FBPurchaseDto
{
    public string requestId;
}

/// <summary>
/// What Facebook answered for a payment, sent to the server to be validated.
/// </summary>
[Serializable]
public class FBPurchaseUpdateDto
{
    public long paymentId;
    public string amount;
    public string currency;
    /// <summary>
    /// The quantity is text here, while FBPurchaseVerifyDto holds it as an int.
    /// </summary>
    public string quantity;
    public string requestId;
    public string status;
    public string signedRequest;
}

[Serializable]
public class FBPurchaseVerifyDto
{
    public string status;
    public int quantity;
    public int newPlayerBalance;
}
