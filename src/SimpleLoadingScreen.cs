/*
 * Base loading-screen behaviour that does three things each frame while a loading bar is assigned.
 * It sends periodic still-loading analytics, rotates a random tip label, and advances the bar.
 * Awake stamps the analytics clock and works out how many tips exist. The bar follows
 * ProgressMonitor's active task progress, and it never moves backwards.
 */
using System;
using UnityEngine;

public class SimpleLoadingScreen : MonoBehaviour
{
  [SerializeField]
  private float _randomTextDelay = 1.5f;
  public LoadingBar _LoadingBar;
  public UILabel _RandomText;
  [SerializeField]
  private int _numberOfRandomStrings;
  private double _timeOfLastLoadEvent;
  private int _currentRandomStringIndex;
  private double _timeLastRandomTextChanged;

  protected virtual void Awake()
  {
    this._timeOfLastLoadEvent = DateUtils.DateTimeToUnixTime(DateTime.Now);
    // A prefab without its tip count set counts the loaded tips, so the redraw below can end.
    if (this._numberOfRandomStrings == 0)
    {
      while (SelfInstantiatingSingleton<LocalisationController>.Instance.LocalisedStrings.ContainsKey(string.Format("LOADING_SCREEN_RANDOM_TEXT_{0:00}", this._numberOfRandomStrings)))
        ++this._numberOfRandomStrings;
    }
  }

  private void Update()
  {
    if (this._LoadingBar == null)
      return;
    double now = DateUtils.DateTimeToUnixTime(DateTime.Now);
    // Still-loading events are throttled: one is sent only when tweak data exists and more than
    // LoadingProgressMinTime has passed since the last one.
    if (TweakSystem.Instance.HasData() && now - this._timeOfLastLoadEvent > SelfInstantiatingSingleton<AnalyticsConfig>.Instance.LoadingProgressMinTime)
    {
      this._timeOfLastLoadEvent = now;
      LoadingAnalyticsHelper.StillLoading();
    }
    // Requiring key _01 means at least two tips are loaded, so UpdateRandomText can find an index
    // different from the current one.
    if (SelfInstantiatingSingleton<LocalisationController>.Instance.LocalisedStrings.ContainsKey("LOADING_SCREEN_RANDOM_TEXT_01") && now - this._timeLastRandomTextChanged > this._randomTextDelay)
      this.UpdateRandomText();
    if (SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance != null)
    {
      ProgressTaskCollection activeTaskCollection = SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance.ActiveTaskCollection;
      // A collection whose name contains "LoadingScreen" shows the start value instead of its own
      // progress.
      if (activeTaskCollection != null && activeTaskCollection.Name != null && !activeTaskCollection.Name.Contains("LoadingScreen"))
        this.UpdateFillPercent(SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance.ActiveTaskCollectionProgress);
      else
        this.UpdateFillPercent(SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance.ProgressStartValue);
    }
    else
      this.UpdateFillPercent(0.0f);
  }

  private void UpdateFillPercent(float newPercent)
  {
    // Values are only raised: with the bar at 0.4, a new value of 0.3 is ignored.
    if (newPercent <= this._LoadingBar.FillPercent)
      return;
    this._LoadingBar.FillPercent = newPercent;
  }

  private void UpdateRandomText()
  {
    // Range with ints excludes the upper bound, giving indexes 0 to count-1.
    int index = UnityEngine.Random.Range(0, this._numberOfRandomStrings);
    // This rerolls until the index differs from the one shown. Because the current index starts at
    // 0, the first tip shown is never _00.
    while (index == this._currentRandomStringIndex)
      index = UnityEngine.Random.Range(0, this._numberOfRandomStrings);
    this._RandomText.gameObject.SetActive(true);
    this._RandomText.locaKey = string.Format("LOADING_SCREEN_RANDOM_TEXT_{0:00}", index);
    this._currentRandomStringIndex = index;
    this._timeLastRandomTextChanged = DateUtils.DateTimeToUnixTime(DateTime.Now);
  }
}
