/*
 * Times scene loads and reports them to AnalyticManager. Setup registers SceneLoadStart and
 * SceneLoadEnd with SceneLoader and starts the clock. Each start records the from and to scene
 * names and sends a start event, StillLoading reports while a load is open, and each end checks
 * the scene name and sends the elapsed time. The fields are static and shared, so only one load is
 * tracked at a time.
 */
using System;

public static class LoadingAnalyticsHelper
{
  private static double _loadStartTime;
  private static string _fromScene = string.Empty;
  private static string _toScene = string.Empty;

  public static void Setup()
  {
    SceneLoader.AddLoadDelegates(new Action<string, string>(LoadingAnalyticsHelper.SceneLoadStart), new Action<string>(LoadingAnalyticsHelper.SceneLoadEnd));
    LoadingAnalyticsHelper._loadStartTime = DateUtils.DateTimeToUnixTime(DateTime.Now);
  }

  public static void StillLoading()
  {
    if (string.IsNullOrEmpty(LoadingAnalyticsHelper._fromScene) || string.IsNullOrEmpty(LoadingAnalyticsHelper._toScene))
      return;
    SingletonBehaviour<AnalyticManager>.Instance.SendStillLoadingEvent(LoadingAnalyticsHelper._fromScene, LoadingAnalyticsHelper._toScene, LoadingAnalyticsHelper._loadStartTime, DateUtils.DateTimeToUnixTime(DateTime.Now));
  }

  private static void SceneLoadStart(string currentScene, string nextScene)
  {
    // A non-empty _fromScene means an earlier load never reached SceneLoadEnd, so a second
    // overlapping start throws instead of overwriting it.
    if (LoadingAnalyticsHelper._fromScene != string.Empty)
      throw new InvalidOperationException("Scene " + nextScene + " is being loaded while " + LoadingAnalyticsHelper._fromScene + " is already loading. Report this on bug http://jira.tool.example/browse/MAT-3674");
    bool restartTimer = true;
    // The first load has no current scene. It is labelled "App Start" and keeps the time stamped
    // in Setup, so its duration is measured from launch.
    if (string.IsNullOrEmpty(currentScene))
    {
      LoadingAnalyticsHelper._fromScene = "App Start";
      restartTimer = false;
    }
    else
      LoadingAnalyticsHelper._fromScene = currentScene;
    LoadingAnalyticsHelper._toScene = nextScene;
    if (restartTimer)
      LoadingAnalyticsHelper._loadStartTime = DateUtils.DateTimeToUnixTime(DateTime.Now);
    SingletonBehaviour<AnalyticManager>.Instance.SendLoadStartEvent(LoadingAnalyticsHelper._fromScene, LoadingAnalyticsHelper._toScene, LoadingAnalyticsHelper._loadStartTime);
  }

  private static void SceneLoadEnd(string loadedScene)
  {
    if (loadedScene != LoadingAnalyticsHelper._toScene)
      throw new InvalidOperationException(string.Format("Scene load Ended {0} doesn't match _toScene {1}", loadedScene, LoadingAnalyticsHelper._toScene));
    // Elapsed time is measured in whatever units DateUtils.DateTimeToUnixTime returns.
    double loadTime = DateUtils.DateTimeToUnixTime(DateTime.Now) - LoadingAnalyticsHelper._loadStartTime;
    SingletonBehaviour<AnalyticManager>.Instance.SendLoadEndEvent(LoadingAnalyticsHelper._fromScene, LoadingAnalyticsHelper._toScene, LoadingAnalyticsHelper._loadStartTime, loadTime);
    // Clearing only _fromScene is enough to allow the next start, and it makes StillLoading return
    // early until then.
    LoadingAnalyticsHelper._fromScene = string.Empty;
  }
}
