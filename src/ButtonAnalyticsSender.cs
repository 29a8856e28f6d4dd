/*
 * Sends a clicked button's hierarchy path to analytics when a tweakable setting allows it. The
 * settings object is created lazily and shared by every sender.
 */
using UnityEngine;

public class ButtonAnalyticsSettings
{
	public ButtonAnalyticsSettings()
	{
		// Registers this object's inspector values with the tweak system under "Settings" and
		// "Buttons".
		_TweakAutoRegister = new TweakAutoRegister(this, "Settings", "Buttons");
	}
	
	[InspectorValue("ShouldSendAnalytics", "Should we send button analytics?")]
	public bool ShouldSendButtonAnalytics { get; set; }

	public TweakAutoRegister _TweakAutoRegister;

}

public class ButtonAnalyticsSender : MonoBehaviour
{
	private static ButtonAnalyticsSettings _settings;
	
	/// <summary>
	/// Created on first use and shared statically by all senders.
	/// </summary>
	private static ButtonAnalyticsSettings Settings
	{
		get
		{
			if (_settings == null)
			{
				_settings = new ButtonAnalyticsSettings();
			}
			return _settings;
		}
	}
	
	/// <summary>
	/// Click message handler; the path identifies which button in the hierarchy was clicked.
	/// </summary>
	void OnClick()
	{
		SendAnalyticsEvent(transform.GetHierachyPath());
	}

	public static void SendAnalyticsEvent(string path)
	{
		// The setting defaults to false, so nothing is sent until it is turned on.
		if (!Settings.ShouldSendButtonAnalytics)
		{
			return;
		}

		SingletonBehaviour<AnalyticManager>.Instance.SendButtonAnalytics(path);
	}
}
