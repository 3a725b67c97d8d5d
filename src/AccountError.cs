/*
 * Wraps an account failure as a PlayFab error or a plain message, setting one field.
 */
using PlayFab;

public class AccountError
{
	public PlayFabError playfabError;

	public string errorString;

	public AccountError(PlayFabError playfabError)
	{
		this.playfabError = playfabError;
	}

	public AccountError(string errorString)
	{
		this.errorString = errorString;
	}
}
