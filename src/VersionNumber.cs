/*
 * Keeps one persistent instance that parses a version text asset in Start and exposes the result.
 * Callers wait for it through WaitForVersionInfo, which runs the callback at once if parsing is
 * done or queues it until Start.
 */
using System;
using UnityEngine;
using Opencoding.CommandHandlerSystem;

class VersionNumber : SelfInstantiatingSingletonBehaviour<VersionNumber>
{
    public TextAsset _VersionFile;
    public VersionInfo VersionInfo { get; private set; }
    public static string VersionString
    {
        get
        {
            // Before Start runs, VersionInfo is still null and "Unknown" is returned even though an instance
            // exists.
            var verStr = "Unknown";
            if (VersionNumber.Instance != null && VersionNumber.Instance.VersionInfo != null)
            {
                verStr = VersionNumber.Instance.VersionInfo.Version;
            }
	        return verStr;
        }
    }

    [CommandHandler(Name = "DisableVersionNumber", Description = "Disable the on screen version Number.")]
    public bool DisableWatermark { get; set; }

    System.Action VersionInfoLoaded = () => { };


    protected override void Awake()
    {
        base.Awake();
        // Sets the watermark flag to true before the handler is registered, so every launch starts
        // with it set.
        DisableWatermark = true;
        CommandHandlers.RegisterCommandHandlers(this);
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        if (_VersionFile != null)
        {
            VersionInfo = new VersionInfo(_VersionFile.text);
        }
        else
        {
            Debug.LogError("No version file!");
        }

        VersionInfoLoaded();
        // Queued callbacks run once here, even when no version file was found and VersionInfo
        // stays null.
        VersionInfoLoaded = null;
    }

    public void WaitForVersionInfo(Action versionInfoAvailable)
    {
        if (VersionInfo != null)
            versionInfoAvailable();
        else
            VersionInfoLoaded += versionInfoAvailable;
    }
}
