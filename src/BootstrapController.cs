using UnityEngine;
using P31;
using Match3;

public class BootstrapController : SingletonBehaviour<BootstrapController> {

	[SerializeField] private UITexture 			_LoadingTexture;
	[SerializeField] private LoadingBar			_LoadingBar;
	[SerializeField] public 	 GameObject		_DebugConsole;
	[SerializeField] private 	 GameObject		_GameAnalyticsSystemTrackerObject;

	protected override void Awake() {
		base.Awake();

		#region Platform Specific Component Setup
		#if UNITY_IPHONE && !UNITY_EDITOR
		gameObject.AddComponent<IosBootstrap>();
		#elif UNITY_WEBPLAYER && !UNITY_EDITOR  
		gameObject.AddComponent<WebBootstrap>();
		#elif UNITY_ANDROID
		gameObject.AddComponent<AndroidBootstrap>();
		#endif
		#endregion
		var baseBootstrap = gameObject.GetComponent<BaseBootstrap>();
		baseBootstrap._LoadingBar = _LoadingBar;
		baseBootstrap._LoadingTexture = _LoadingTexture;
		baseBootstrap._GameAnalyticsSystemTracker = _GameAnalyticsSystemTrackerObject;
	}
}
