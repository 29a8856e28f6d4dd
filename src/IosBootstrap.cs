/*
 * Configures the iOS start-up. It points the dependency graph at streaming assets, makes sure the
 * persistent asset bundle folder exists, and shows the splash once version info arrives. It then
 * queues eleven steps that run in order through ProcessNextAction.
 */
using UnityEngine;
using Match3;
using P31;
using System.IO;
using Facebook;



public class IosBootstrap : BaseBootstrap
{
	public override void StartPlatformSpecificBootstrapSequence()
	{
		_dependencyGraphFilePath = FileSystemUtils.BuildPlatformSpecificPath(Application.streamingAssetsPath + "/AssetBundles/DependencyGraph.json");
		InitCommandHandlers();

		if(!Directory.Exists(Application.persistentDataPath + "/AssetBundles"))
		{
			Directory.CreateDirectory(Application.persistentDataPath + "/AssetBundles");
		}

		// Bootstrapping needs to wait until version info is available before it can continue
		VersionNumber.Instance.WaitForVersionInfo( DisplaySplashImage );
		
		// setup the actions required prior to loading... 
		_bootstrapSequence.Add(SetupLoadingMessagesFromDeviceLanguage);
		_bootstrapSequence.Add(LoadTweakData);
		_bootstrapSequence.Add(LoadPlayerData);
		_bootstrapSequence.Add(ApplyLocalisationTweakData);
		_bootstrapSequence.Add(LoadGameAnalytics);
		_bootstrapSequence.Add(ProcessCrashReport);

		_bootstrapSequence.Add(LoadFacebookSettings);

		_bootstrapSequence.Add(AttemptToPerformLogin);
		_bootstrapSequence.Add(SendAppLaunchedEvent);

		_bootstrapSequence.Add(LoadSponsorPay);

		// Last step: it never calls ProcessNextAction itself but ends in the main menu or in
		// LoadCurrentMapArea.
		_bootstrapSequence.Add(CheckIfVersionIsSupported);
	}
}
