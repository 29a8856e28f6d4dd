/*
 * Draws a full-screen debug window showing a timeline of progress tasks, such as bundle downloads
 * and loads, grouped into collections. ProgressMonitor hands each new collection to
 * RegisterProgressTaskCollection. The window stays hidden until the ProgressLog console command
 * turns it on. Each GUI pass drops collections with no active or completed tasks, reserves one
 * scroll area tall enough for the list, and on repaint draws the visible collections newest first.
 * Within a collection, tasks are sorted by the chosen key. Each task becomes a row with its name,
 * its size and a bar scaled from the collection's start and end times.
 */
using Opencoding.CommandHandlerSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Created on demand as a singleton by its base class and kept across scene loads.
/// </summary>
internal class ProgressLog : SelfInstantiatingSingletonBehaviour<ProgressLog>
{
    /// <summary>
    /// Every comparator in DrawTaskCollection compares b to a, so each key sorts in descending
    /// order.
    /// </summary>
    private enum SortMethod
    {
        START_TIME,
        END_TIME,
        DURATION,
        NAME,
        INITIALIZATION_TIME,
    }

    /// <summary>
    /// Pixel height of one task row. Both the scroll-area height calculation and row drawing use
    /// it, so they stay in step.
    /// </summary>
    private const Int32 PROGRESS_ROW_HEIGHT = 20;
    private const Int32 COLLECTION_PADDING = 4;
    private const Int32 COLLECTION_SPACING = 4;

    private Boolean _visible;
    private Vector2 _scrollPosition = Vector2.zero;
    private GUIStyle _boldStyle;
    private GUIStyle _centredStyle;
    private GUIStyle _boxStyle;
    /// <summary>
    /// Each texture is 1x1 and stretched by DrawTexture to fill bars and marker lines.
    /// </summary>
    private Texture2D _nowUnloadedDownloadBarBackgroundTexture;
    private Texture2D _downloadBarBackgroundTexture;
    private Texture2D _loadBarBackgroundTexture;
    private Texture2D _greyTexture;
    /// <summary>
    /// Starts at START_TIME, the first enum member, until a toggle is clicked.
    /// </summary>
    private SortMethod _sortMethod;
    /// <summary>
    /// When true, queued tasks add rows to each collection and are drawn after active and completed
    /// ones.
    /// </summary>
    private Boolean _showQueuedTasks;

    private readonly List<ProgressTaskCollection> _taskCollections = new List<ProgressTaskCollection>();

    /// <summary>
    /// Builds the bar textures, registers ProgressLogCommand with the command system, and keeps the
    /// object alive across scene loads before the base singleton setup runs.
    /// </summary>
    protected override void Awake()
    {
        _nowUnloadedDownloadBarBackgroundTexture = UIUtilities.CreateTexture(1, 1, new Color(0f / 255f, 102f / 255f, 0f / 255f, 1f));
        _downloadBarBackgroundTexture = UIUtilities.CreateTexture(1, 1, new Color(0f / 255f, 0.7f, 0f / 255f, 1f));
        _loadBarBackgroundTexture = UIUtilities.CreateTexture(1, 1, new Color(0f / 255f, 0f / 255f, 0.7f, 1f));
        _greyTexture = UIUtilities.CreateTexture(1, 1, new Color(153f / 255f, 153f / 255f, 153f / 255f, 1f));

        CommandHandlers.RegisterCommandHandlers(this);
        DontDestroyOnLoad(gameObject);
        base.Awake();
    }

    protected override void OnDestroy()
    {
        // Unregisters the handlers so the command system stops calling into a destroyed object.
        CommandHandlers.UnregisterCommandHandlers(this);
        base.OnDestroy();
    }

    /// <summary>
    /// Called with no argument, the command shows the window. Called with false, it hides it.
    /// </summary>
    [CommandHandler(Name = "ProgressLog", Description = "Shows a log of all the progress items (downloads and level loads) and useful information about them.")]
    private void ProgressLogCommand(Boolean show = true)
    {
        _visible = show;
    }

    public void RegisterProgressTaskCollection(ProgressTaskCollection progressTaskCollection)
    {
        _taskCollections.Add(progressTaskCollection);
    }

    private void OnGUI()
    {
        if (!_visible)
        {
            return;
        }

        // Styles are built on the first visible GUI pass, inside OnGUI where the skin styles
        // "Label" and "box" can be looked up. _boldStyle doubles as the flag for all three.
        if (_boldStyle == null)
        {
            _boldStyle = new GUIStyle { fontStyle = FontStyle.Bold, normal = { textColor = Color.white } };
            _centredStyle = new GUIStyle("Label") { normal = { textColor = Color.white }, alignment = TextAnchor.UpperCenter, padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0) };
            _boxStyle = new GUIStyle("box");
        }

        // The window covers the whole screen every frame while visible. WindowFunc draws its
        // contents.
        GUI.Window(15, new Rect(0, 0, Screen.width, Screen.height), WindowFunc, "Progress Log");
    }

    /// <summary>
    /// The sort toggles act like radio buttons: each shows as on only for the current key, and
    /// clicking any of them selects its key.
    /// </summary>
    private void WindowFunc(Int32 id)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Sort by: ");
        if (GUILayout.Toggle(_sortMethod == SortMethod.INITIALIZATION_TIME, "Initialization Order"))
        {
            _sortMethod = SortMethod.INITIALIZATION_TIME;
        }
        if (GUILayout.Toggle(_sortMethod == SortMethod.START_TIME, "Start Time"))
        {
            _sortMethod = SortMethod.START_TIME;
        }
        if (GUILayout.Toggle(_sortMethod == SortMethod.DURATION, "Duration"))
        {
            _sortMethod = SortMethod.DURATION;
        }
        if (GUILayout.Toggle(_sortMethod == SortMethod.END_TIME, "End Time"))
        {
            _sortMethod = SortMethod.END_TIME;
        }
        if (GUILayout.Toggle(_sortMethod == SortMethod.NAME, "Name"))
        {
            _sortMethod = SortMethod.NAME;
        }
        GUILayout.FlexibleSpace();
        _showQueuedTasks = GUILayout.Toggle(_showQueuedTasks, "Show queued tasks");
        GUILayout.EndHorizontal();

        _scrollPosition = GUILayout.BeginScrollView(_scrollPosition);

        // We need to clone the list of task collections because otherwise the enumerable would change while
        // we're enumerating it (because tasks complete during the enumeration).

        var clonedTaskCollections = from taskCollection in _taskCollections where taskCollection.ActiveOrCompletedTaskCount != 0 select taskCollection;
        // Collections holding only queued tasks are left out even when queued tasks are shown.
        List<ProgressTaskCollection> clonedTaskCollectionList = clonedTaskCollections.ToList();

        // Height of one line in the bold style, used as each collection's title height.
        var labelStyleHeight = _boldStyle.CalcHeight(new GUIContent(String.Empty), 100f);
        int totalTasks = 0;
        if (_showQueuedTasks)
        {
            foreach (var taskCollection in clonedTaskCollectionList)
            {
                totalTasks += taskCollection.TaskCount;
            }
        }
        else
        {
            foreach (var taskCollection in clonedTaskCollectionList)
            {
                totalTasks += taskCollection.ActiveOrCompletedTaskCount;
            }
        }

        // Each collection adds its title plus padding above and below, each task adds one row, and
        // spacing goes between collections. Example: 2 registered collections, title height 16 and
        // 5 tasks give 2*(8+16) + 5*20 + 1*4 = 152 pixels.
        float groupsHeight = _taskCollections.Count * (COLLECTION_PADDING * 2 + labelStyleHeight) + totalTasks * PROGRESS_ROW_HEIGHT + (_taskCollections.Count - 1) * COLLECTION_SPACING;
        // GetRect runs on every event so the layout matches between Layout and Repaint passes.
        // Drawing itself happens only on Repaint.
        Rect rect = GUILayoutUtility.GetRect(0, 2000, groupsHeight, groupsHeight);

        if (Event.current.type == EventType.Repaint)
        {
            float yOffset = 0;
            // Collections are registered oldest first, so reversing the list puts the newest
            // collection at the top.
            foreach (ProgressTaskCollection taskCollection in clonedTaskCollectionList.AsEnumerable().Reverse())
            {
                // Spacing goes before every collection except the first.
                if (yOffset != 0)
                {
                    yOffset += COLLECTION_SPACING;
                }

                Int32 tasks = _showQueuedTasks ? taskCollection.TaskCount : taskCollection.ActiveOrCompletedTaskCount;
                var height = tasks * PROGRESS_ROW_HEIGHT + labelStyleHeight + COLLECTION_PADDING * 2;
                // Collections lying wholly outside the scrolled viewport are skipped but still
                // advance yOffset. Example: with scroll 500 and screen height 800, a block
                // spanning 100 to 300 is skipped, while one spanning 450 to 600 is drawn.
                if (yOffset + height >= _scrollPosition.y && yOffset <= _scrollPosition.y + Screen.height)
                {
                    DrawTaskCollection(new Rect(0, yOffset, rect.width, height), taskCollection);
                }
                
                yOffset += height;
            }
        }
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Draws one collection's box and title, then one row per task, stacked below the title.
    /// </summary>
    private void DrawTaskCollection(Rect rect, ProgressTaskCollection taskCollection)
    {
        // Compute the approximate download size.
        float totalSizeInMb = 0f;
        foreach (var task in taskCollection.ActiveTasks.OfType<BundleDownload>())
        {
            // Active downloads count in proportion to their progress. A bundle of size 10 at
            // progress 0.4 adds 4.
            totalSizeInMb += task.AssetBundleInfo.Size * task.Progress;
        }
        foreach (var task in taskCollection.CompletedTasks.OfType<BundleDownload>())
        {
            totalSizeInMb += task.AssetBundleInfo.Size;
        }

        // The box is drawn over the full rect first. The rect is then inset by the padding for the
        // title and rows.
        _boxStyle.Draw(rect, false, false, false, false);
        rect.x += COLLECTION_PADDING;
        rect.yMin += COLLECTION_PADDING;
        rect.width -= COLLECTION_PADDING * 2;
        rect.height -= COLLECTION_PADDING * 2;
        // Title shows the name, the collection's duration in "00.00" format (3.5 becomes 03.50s)
        // and the summed size.
        GUI.Label(rect, taskCollection.Name + " (" + (taskCollection.EndTime - taskCollection.StartTime).ToString("00.00") + "s, " + totalSizeInMb.ToString() + ")", _boldStyle);

        // Rows are gathered as active, then completed, then queued tasks, before sorting.
        List<IProgressTask> progressTasks = taskCollection.ActiveTasks.ToList();
        progressTasks.AddRange(taskCollection.CompletedTasks);
        if (_showQueuedTasks)
            progressTasks.AddRange(taskCollection.QueuedTasks);

        switch (_sortMethod)
        {
            case SortMethod.DURATION:
                // Longest duration first: a 3 s task comes before a 1 s task.
                progressTasks.Sort((IProgressTask a, IProgressTask b) => (b.EndTime - b.StartTime).CompareTo(a.EndTime - a.StartTime));
                break;
            case SortMethod.START_TIME:
                progressTasks.Sort((IProgressTask a, IProgressTask b) => b.StartTime.CompareTo(a.StartTime));
                break;
            case SortMethod.END_TIME:
                // When either task is complete, end times compare descending. Two incomplete tasks
                // compare as equal.
                progressTasks.Sort((IProgressTask a, IProgressTask b) =>
                {
                    if (b.IsComplete || a.IsComplete)
                    {
                        return b.EndTime.CompareTo(a.EndTime);
                    }
                    return 0;
                });
                break;
            case SortMethod.NAME:
                // Reverse ordinal order, so "Z" comes before "A".
                progressTasks.Sort((IProgressTask a, IProgressTask b) => String.CompareOrdinal(b.Name, a.Name));
                break;
            case SortMethod.INITIALIZATION_TIME:
                progressTasks.Sort((IProgressTask a, IProgressTask b) => b.InitializationTime.CompareTo(a.InitializationTime));
                break;
        }

        // The title height is truncated to whole pixels, and rows start directly below it.
        Int32 headerHeight = (int)_boldStyle.CalcHeight(new GUIContent(string.Empty), 100);
        var yOffset = rect.yMin + headerHeight;
        foreach (var progressTask in progressTasks)
        {
            var taskRect = new Rect(rect.xMin, yOffset, rect.width, PROGRESS_ROW_HEIGHT);
            DrawLogItem(taskRect, taskCollection, progressTask);
            yOffset += PROGRESS_ROW_HEIGHT;
        }
    }

    /// <summary>
    /// Lays out one row: the name in the first 150 pixels tinted with the task's label colour, the
    /// size in the next 100, and the timeline across the rest.
    /// </summary>
    private void DrawLogItem(Rect rect, ProgressTaskCollection taskCollection, IProgressTask progressTask)
    {
        // The timeline spans the whole collection's duration, not just this task's.
        var duration = taskCollection.EndTime - taskCollection.StartTime;
        using (new GUIChangeColor(progressTask.LabelColor))
        {
            GUI.Label(new Rect(rect.xMin, rect.yMin, 150, PROGRESS_ROW_HEIGHT), progressTask.Name);
        }

        // If this is an asset bundle download, display the size after the label.
        var bundleDownload = progressTask as BundleDownload;
        string sizeString = String.Empty;
        if (bundleDownload != null)
        {
            sizeString = bundleDownload.AssetBundleInfo.Size.ToString();
        }

        GUI.Label(new Rect(rect.xMin + 150, rect.yMin, 100, PROGRESS_ROW_HEIGHT), sizeString);

        Single labelOffset = 250;

        rect.x += labelOffset;
        rect.width -= labelOffset;
        // Pixels per unit of time. A 1000-pixel timeline over a 20 s collection gives 50 pixels
        // per second.
        float width = rect.width / duration;

        // Non-download tasks use the load texture. Downloads use one texture when their bundle
        // reports IsDownloaded and another when it does not.
        var barColor = _loadBarBackgroundTexture;
        if (bundleDownload != null)
        {
            if (bundleDownload.AssetBundleInfo.IsDownloaded)
            {
                barColor = _downloadBarBackgroundTexture;
            }
            else
            {
                barColor = _nowUnloadedDownloadBarBackgroundTexture;
            }
        }

        // The time marker (short vertical lines) should be placed at 1/5th of the way over the duration progress bar.
        int timeBlipInterval = (int)(duration / 5f);

        // Protect against devide-by-zero.
        if(timeBlipInterval == 0) 
            timeBlipInterval = 1;

        // Place the time markers.
        for (int x = 0; x < duration; x += timeBlipInterval) {
            // With duration 12.7, the interval is 2, so markers fall at 0, 2, 4 up to 12, each at
            // x times the per-second width.
            GUI.DrawTexture(new Rect(rect.x + width * x, rect.yMin, 1, rect.height + 1), _greyTexture);
        }

        // Started tasks get a bar from their start time to their end time, offset from the
        // collection's start.
        if (!progressTask.IsWaitingToStart)
        {
            var startOffset = progressTask.StartTime - taskCollection.StartTime;
            var taskDuration = progressTask.EndTime - progressTask.StartTime;
            // Example: a task starting 4 s after the collection and lasting 2 s, at 50 pixels per
            // second, gives a bar 200 pixels in and 100 wide, inset 1 pixel from the row top and 4
            // pixels shorter than the row.
            var barPosition = new Rect(rect.x + startOffset * width, rect.y + 1, taskDuration * width, PROGRESS_ROW_HEIGHT - 4);
            GUI.DrawTexture(barPosition, barColor);
            // Completed tasks show their duration, e.g. "2.00s". Others show progress truncated to
            // a whole percent, so 0.374 becomes "37%".
            var label = progressTask.IsComplete ? taskDuration.ToString("0.00s") : (int)(progressTask.Progress * 100) + "%";
            var content = new GUIContent(label);
            var newRect = barPosition;
            var labelWidth = _centredStyle.CalcSize(content).x;
            var overflow = labelWidth - newRect.width;
            // Widens the label rect evenly on both sides so a narrow bar still shows its centred
            // label in full. A 40-pixel label on a 10-pixel bar extends 15 pixels each way.
            if (newRect.width < labelWidth)
            {
                newRect.xMin -= overflow / 2f;
                newRect.xMax += overflow / 2f;
            }
            GUI.Label(newRect, content, _centredStyle);
        }
        else
        {
            // Draw a notch at the beggining that increases in length from left to right.
            var barStart = progressTask.InitializationTime - taskCollection.StartTime;
            // A waiting task is drawn as a 1-pixel line near the row bottom, from its
            // initialization time to the current real time, so it grows while the task stays
            // queued.
            var barLength = Time.realtimeSinceStartup - progressTask.InitializationTime;
            var barPosition = new Rect(rect.x + barStart * width, rect.y + PROGRESS_ROW_HEIGHT - 6, barLength * width, 1);
            GUI.DrawTexture(barPosition, barColor);
        }
    }
}
