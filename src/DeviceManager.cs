/*
 * Works out the screen profile the game lays itself out for: an orientation, a resolution
 * normalized to that orientation, a device type, and a scale factor against a reference of 640
 * pixels wide in portrait or 768 high in landscape. On Android and web players the constructor
 * derives these from the live screen. On the macOS editor and the iOS player it leaves them for
 * SetDeviceForEditor, which applies a preset chosen from Match3Device. Each ready path sets the
 * static _hasSetup flag and fires the static completion action. Load stores that action before
 * checking the flag, so a caller registered through Load is told about setup whether it finished
 * earlier or later. On Android, OnAwake also reads the locale and passes the build number to
 * native code.
 */
using System;
using System.Reflection;
using UnityEngine;
using CommonTypes;

public class DeviceManager : SelfInstantiatingSingleton<DeviceManager>, ISelfInstantiatingSingleton
{
	public enum OrientationType { PORTRAIT, LANDSCAPE };

	/// <summary>
	/// Reference sizes for ScaleToFixedDimension: landscape layouts scale against a 768-pixel
	/// height and portrait ones against a 640-pixel width.
	/// </summary>
	public const int LANDSCAPE_FIXED_HEIGHT = 768;
	public const int PORTRAIT_FIXED_WIDTH = 640;

	public AssetBundle AssetBundlePackage{set ; get ;}
	public string DeviceLanguage { get; private set; }
	public string DeviceLocale { get; private set; }

	/// <summary>
	/// Backing field for Device. It stays UNSET, the first enum member, until a constructor branch
	/// or SetDeviceForEditor assigns it.
	/// </summary>
	Match3Device.Type _device;

	/// <summary>
	/// One instance reused by GetScreenSize, which overwrites its width and height on every call.
	/// </summary>
	private CommonTypes.Size2DInt cachedScreenSize = new CommonTypes.Size2DInt(0, 0);

	/// <summary>
	/// Shared completion callback, a no-op until Load replaces it. The constructor and
	/// SetDeviceForEditor invoke whatever is stored at that moment.
	/// </summary>
	private static Action _setupCompleteAction = () => {};
	private static bool _hasSetup = false;

	public static bool IsAudioPlayingElsewhere()
	{
		return false;
	}

	public static string GetDeviceString()
	{
		return string.Empty;
	}

	public static float GetQualityScale()
	{
		return 1.0f;
	}

	/// <summary>
	/// Any platform other than Android, including editors and web players, reports "ios".
	/// </summary>
	public string GetPlatformString()
	{
		return Application.platform == RuntimePlatform.Android ? "android" : "ios";
	}

	public string GetAppStoreURL()
	{
		return "itms://itunes.apple.com/app/idYOUR_APP_ID";
	}

	public static bool IsDeviceIPad()
	{
		return false;
	}

	public Match3Device.Type Device
	{
		get
		{
			return _device;
		}
		
		set
		{
			_device = value;
		}
	}

	public DeviceManager.OrientationType Orientation
	{
		get;
		private set;
	}

	public float ScaleToFixedDimension
	{
		get;
		private set;
	}

	public CommonTypes.Size2DInt DeviceScreenResolution
	{
		get;
		private set;
	}

	public string LocalTimeZone
	{
		get
		{
			// Gives the standard-time name even while daylight saving time is in effect.
			return System.TimeZone.CurrentTimeZone.StandardName;
		}
	}

	/// <summary>
	/// Reads the screen size once and guesses the orientation from its aspect before the platform
	/// switch, so Orientation is set even on platforms the switch leaves alone.
	/// </summary>
	public DeviceManager()
	{	
		Size2DInt screenSize = GetScreenSize();
		//This lines needs to be here to prevent black/blank screen when launching app after a crash
		if(screenSize.width > screenSize.height)
		{
			Orientation = OrientationType.LANDSCAPE;
		}
		else
		{
			Orientation = OrientationType.PORTRAIT;
		}
		ScaleToFixedDimension = 1; // 1 is default, no scaling
		
		switch(Application.platform)
		{
		case RuntimePlatform.Android:
			// Android is always treated as portrait. The resolution is swapped to be taller than
			// wide and the scale is width over 640, so 1080x1920 gives 1.6875.
			Orientation = OrientationType.PORTRAIT;
			Device = Match3Device.Type.ANDROID_PORTRAIT;
			DeviceScreenResolution = EnforceScreenSizeForOrientation(screenSize,Orientation);
			
			if(Orientation == OrientationType.PORTRAIT)
			{
				ScaleToFixedDimension = (float)(DeviceScreenResolution.width)/(float)PORTRAIT_FIXED_WIDTH;
			}
			else
			{
				ScaleToFixedDimension = (float)(DeviceScreenResolution.height)/(float)LANDSCAPE_FIXED_HEIGHT;
			}

			// Setting the flag before the callback runs means anything the callback triggers
			// already sees setup as done.
			_hasSetup = true;
			_setupCompleteAction();
			break;
			
		case RuntimePlatform.OSXWebPlayer:
		case RuntimePlatform.WindowsWebPlayer:
			// Web players are forced to landscape and keep a scale of 1.
			Orientation = OrientationType.LANDSCAPE;
			Device = Match3Device.Type.INTERNET;
			DeviceScreenResolution = EnforceScreenSizeForOrientation(screenSize,Orientation);
			_hasSetup = true;
			_setupCompleteAction();
			break;
		// On the macOS editor and the iOS player nothing is marked ready here; setup completes
		// only when SetDeviceForEditor runs.
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.IPhonePlayer:
			break;
		default:
		    // Other platforms keep the aspect-based orientation, a scale of 1 and device UNSET,
		    // and DeviceScreenResolution is not assigned here.
		    _hasSetup = true;
			_setupCompleteAction();
			break;

		}
		
	}

	/// <summary>
	/// Stores the callback before testing _hasSetup, so if setup has not finished, the later call
	/// from the constructor or SetDeviceForEditor fires this callback rather than an older one.
	/// Only the last callback passed in is kept. Otherwise it reads Instance and calls Init, which
	/// does nothing.
	/// </summary>
	public static void Load(Action completeAction)
	{
		_setupCompleteAction = completeAction;
		if(_hasSetup)
		{
			_setupCompleteAction();
		}
		else
		{
			DeviceManager deviceManager = Instance;
			deviceManager.Init();
		}
	}

	/// <summary>
	/// Returns a new size with the same two numbers, swapped when their aspect contradicts the
	/// requested orientation. For example, portrait with 1920x1080 becomes 1080x1920; a square or
	/// already matching size comes back unchanged. The input is never written to.
	/// </summary>
	private CommonTypes.Size2DInt EnforceScreenSizeForOrientation(CommonTypes.Size2DInt prevScreenSize, OrientationType orientation)
	{
		Size2DInt replacementScreenSize = new Size2DInt(prevScreenSize.width,prevScreenSize.height);
		
		switch(orientation)
		{
		case OrientationType.LANDSCAPE:
			if (replacementScreenSize.height > replacementScreenSize.width)
			{
				replacementScreenSize.width = prevScreenSize.height;
				replacementScreenSize.height = prevScreenSize.width;
			}
			break;
		case OrientationType.PORTRAIT:
			if (replacementScreenSize.width > replacementScreenSize.height)
			{
				replacementScreenSize.width = prevScreenSize.height;
				replacementScreenSize.height = prevScreenSize.width;
			}
			break;
		}
		return replacementScreenSize;
	}

	/// <summary>
	/// Classifies a size by exact pixel counts after normalizing it. In landscape only a 2048 width
	/// counts as retina. In portrait a 640 width means retina, and widescreen only when the height
	/// is exactly 1136; any other width means non-retina.
	/// </summary>
	private Match3Device.Type GetDevice(Size2DInt screenSize, OrientationType orientation)
	{
		Size2DInt newScreenSize = EnforceScreenSizeForOrientation(screenSize,Orientation);
		
		switch(orientation)
		{
		case OrientationType.LANDSCAPE:
			if (newScreenSize.width == 2048)
			{	// iPad
				return Match3Device.Type.IPAD_UNKNOWN_RETINA;
			}
			else
			{	// iPad
				return Match3Device.Type.IPAD_UNKNOWN_NON_RETINA;
			}
		case OrientationType.PORTRAIT:
		default:
			if (newScreenSize.width == PORTRAIT_FIXED_WIDTH)
			{
				if (newScreenSize.height == 1136)
				{	// iPhone 5
					return Match3Device.Type.IPHONE_RETINA_WIDESCREEN;
				}
				else
				{
					return Match3Device.Type.IPHONE_UNKNOWN_RETINA;
				}
			}
			else
			{
				return Match3Device.Type.IPHONE_UNKNOWN_NON_RETINA;
			}
		}
	}

	public void Init()
	{
	}

	/// <summary>
	/// Refreshes from Screen on each call, so the result reflects the current window rather than
	/// the size seen at construction.
	/// </summary>
	public CommonTypes.Size2DInt GetScreenSize()
	{
		cachedScreenSize.width = Screen.width;
		cachedScreenSize.height = Screen.height;
		return cachedScreenSize;
	}
	
	/// <summary>
	/// Reaches the editor's game view through reflection. The type and method are looked up on the
	/// first call, and the method is invoked only then, so every later call returns that first
	/// size.
	/// </summary>
	public static Vector2 GetMainGameViewSize()
	{
		if (cachedEditorType == null) {
			cachedEditorType = System.Type.GetType ("UnityEditor.GameView,UnityEditor");
		}
		if (cachedSizeMethod == null) {
			cachedSizeMethod = (MethodInfo)cachedEditorType.GetMethod ("GetSizeOfMainGameView", BindingFlags.NonPublic | BindingFlags.Static);
			cachedVectorScreenSize = (Vector2)cachedSizeMethod.Invoke (null, null);
		}
		return cachedVectorScreenSize;
	}

	private static Vector2 cachedVectorScreenSize = default(Vector2);
	private static Type cachedEditorType = null;
	private static MethodInfo cachedSizeMethod = null;

	/// <summary>
	/// Resets the scale to 1 and the device to UNSET, then applies the preset for the given type; a
	/// null argument leaves UNSET and falls to the default branch.
	/// </summary>
	public void SetDeviceForEditor(Match3Device match3Device)
	{
		ScaleToFixedDimension = 1;
		_device = Match3Device.Type.UNSET;
		if(match3Device != null)
		{
			_device = match3Device.Device;
		}
		CommonTypes.Size2DInt screenSize = GetScreenSize();
		switch(Device)
		{
		case Match3Device.Type.IPHONE_UNKNOWN_NON_RETINA:
		case Match3Device.Type.IPHONE_3GS:
			DeviceScreenResolution = new Size2DInt(320,480);
			Orientation = OrientationType.PORTRAIT;
			// 320 is half the 640 reference, hence 0.5; the 640-wide presets below keep a scale of
			// 1.
			ScaleToFixedDimension = 0.5f;
			break;
		case Match3Device.Type.IPHONE_UNKNOWN_RETINA:
		case Match3Device.Type.IPHONE_4:
		case Match3Device.Type.IPOD_TOUCH_4:
		case Match3Device.Type.IPHONE_4S:
			DeviceScreenResolution = new Size2DInt(PORTRAIT_FIXED_WIDTH,960);
			Orientation = OrientationType.PORTRAIT;
			break;
		case Match3Device.Type.IPHONE_RETINA_WIDESCREEN:
			DeviceScreenResolution = new Size2DInt(PORTRAIT_FIXED_WIDTH,1136);
			Orientation = OrientationType.PORTRAIT;
			break;
		case Match3Device.Type.IPAD:
		case Match3Device.Type.IPAD_UNKNOWN_NON_RETINA:
			DeviceScreenResolution = new Size2DInt(1024,LANDSCAPE_FIXED_HEIGHT);
			Orientation = OrientationType.LANDSCAPE;
			break;
		case Match3Device.Type.IPAD_RETINA:
		case Match3Device.Type.IPAD_UNKNOWN_RETINA:
			DeviceScreenResolution = new Size2DInt(2048,1536);
			Orientation = OrientationType.LANDSCAPE;
			break;
		case Match3Device.Type.ANDROID_PORTRAIT:
		// UNSET, ANDROID_PORTRAIT, INTERNET and any other type use the live screen, taking
		// orientation from its aspect and the scale from the matching reference. For example,
		// 540x960 gives 0.84375 and 760x570 gives 570/768, about 0.742.
		default:
			DeviceScreenResolution = new Size2DInt(screenSize.width,screenSize.height);
			Orientation = DeviceScreenResolution.width > DeviceScreenResolution.height?OrientationType.LANDSCAPE:OrientationType.PORTRAIT;
			if(Orientation == OrientationType.PORTRAIT)
			{
				ScaleToFixedDimension = (float)(DeviceScreenResolution.width)/(float)PORTRAIT_FIXED_WIDTH;
			}
			else
			{
				ScaleToFixedDimension = (float)(DeviceScreenResolution.height)/(float)LANDSCAPE_FIXED_HEIGHT;
			}
			break;
		}
		// Every call marks setup done and fires the stored callback again, so changing the device
		// in the editor re-runs whatever Load registered.
		_hasSetup = true;
		_setupCompleteAction();
	}

	public void DeviceChanged(Match3Device match3Device)
	{
		SetDeviceForEditor(match3Device);
	}
	
	/// <summary>
	/// Both steps act only on Android; elsewhere DeviceLocale and DeviceLanguage stay null.
	/// </summary>
	public void OnAwake()
	{
		SetupLocaleAndLanguage();
		SetAndroidBundleVersion();
	}

	private void SetupLocaleAndLanguage()
	{
		if(Application.platform == RuntimePlatform.Android){
			var msgClass = new AndroidJavaClass("com.zensarex.mrandroidbridge.Bridge");
			this.DeviceLocale = msgClass.CallStatic<string>("GetLocale");
			// The language is the part before the first underscore, so "en_GB" gives "en"; a
			// locale without an underscore is used whole.
			this.DeviceLanguage = DeviceLocale.Split('_')[0];
		}
	}
	
	public void OnDestroy()
	{
	}
	
	/// <summary>
	/// Portrait adds a "_portrait" suffix; landscape adds nothing.
	/// </summary>
	private string GetPathExtraForOrientation(OrientationType orientation)
	{
		switch(orientation)
		{
		case OrientationType.PORTRAIT:
			return "_portrait";
		default:
			return string.Empty;
		}
	}

	public static string GenerateUniqueDeviceIdentifier()
	{
		// Nothing is generated here; each call returns the identifier the engine reports.
		return SystemInfo.deviceUniqueIdentifier;
	}

	public static string GenerateUniqueDeviceType()
	{
		return SystemInfo.deviceModel;
	}

	public string SplashImageForDevice()
	{
		// Reads the singleton's Device rather than this object's. ANDROID_PORTRAIT shares the 2x
		// name with the retina phone types, and UNSET or any unlisted type falls back to
		// "Default".
		switch(Instance.Device)
		{
		case Match3Device.Type.IPAD:
		case Match3Device.Type.IPAD_UNKNOWN_NON_RETINA:
		case Match3Device.Type.INTERNET:
			return "Default-Landscape";
		case Match3Device.Type.IPAD_RETINA:
		case Match3Device.Type.IPAD_UNKNOWN_RETINA:
			return "Default-Landscape@2x";
		case Match3Device.Type.IPHONE_RETINA_WIDESCREEN:
			return "Default-568h@2x";
		case Match3Device.Type.IPHONE_UNKNOWN_RETINA:
		case Match3Device.Type.IPHONE_4:
		case Match3Device.Type.IPHONE_4S:
			return "Default@2x";
		case Match3Device.Type.IPHONE_UNKNOWN_NON_RETINA:
		case Match3Device.Type.IPHONE_3GS:
			return "Default";
		case Match3Device.Type.ANDROID_PORTRAIT:
			return "Default@2x";
		default:
			return "Default";
		}
	}

	private void SetAndroidBundleVersion()
	{
		// This calls an Android Java class on Android only; OnAwake reaches it right after the
		// locale step.
		if (Application.platform != RuntimePlatform.Android)
		{
			return;
		}
		var msgClass = new AndroidJavaClass("com.zensarex.OBBVideoPlayer.VideoPlayer");
		int buildId = VersionNumber.Instance.VersionInfo.BuildID;
		// A build ID below 1, for example 0, is sent as 1.
		if (buildId < 1)
		{
			buildId = 1;
		}
		msgClass.CallStatic("setBundleVersion", buildId);
	}
}
