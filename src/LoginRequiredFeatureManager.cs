using System;

/// <summary>
/// Runs an action that needs a Facebook login, or asks the player to log in first.
/// </summary>
public static class LoginRequiredFeatureManager
{
	/// <summary>
	/// Signed in: the action runs now. Otherwise the login prompt opens with the (already
	/// localised) message; with performAfterLogin the action runs once the login flow ends signed
	/// in, otherwise the player has to ask again.
	/// </summary>
	public static void TryToDoLoginRequiredAction(Action action, string message, bool performAfterLogin = false)
	{
		if (SingletonBehaviour<LoginManager>.Instance != null && SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
		{
			action();
			return;
		}

		LoginRequiredWindow.ShowWithMessage(message, performAfterLogin ? action : null);
	}
}
