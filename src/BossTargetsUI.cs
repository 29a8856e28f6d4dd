/*
 * Shows two rows of harvest target counters, one for the player and one for the boss, built from
 * clones of a template element, and turns on a glow for whichever side is current. SetupForPlayer
 * is the entry point: it moves the glow when the current player changes, builds both rows on its
 * first call, and after that only refreshes the current side's values. Cleanup destroys the clones
 * and puts the template back under the player grid, so a later SetupForPlayer builds the rows
 * again. Setup and Cleanup both set a flag that the next Update uses to make both grids
 * reposition.
 */
using System;
using System.Collections.Generic;
using Match3;
using UnityEngine;

public class BossTargetsUI : MonoBehaviour
{
    public HarvestTargetElement _TemplateElement;
    public UIGrid _PlayerElementGrid;
    public UIGrid _BossElementGrid;
    public ParticleSystem _PlayerSelectedGlow;
    public ParticleSystem _BossSelectedGlow;

    private Match3.PlayerRef _currentPlayer = null;
    
    public bool HasBeenSetup { get; private set; }

    public void SetupForPlayer(HarvestLevelModeInfo harvestLevelModeInfo, Match3.PlayerRef playerRef)
    {
        // The comparison is taken before the assignment, so the glow is only toggled when the
        // player actually changes; the field starts as null, so the first call always updates it.
        bool fUpdateGlow = _currentPlayer != playerRef;
        _currentPlayer = playerRef;
        if (fUpdateGlow)
        {
            UpdateSelectedGlow();
        }

        // An empty player list marks the rows as not yet built; Cleanup clears it, so the next
        // call rebuilds.
        if(_playerTargetElements.Count == 0)
        {
            InitialSetup(harvestLevelModeInfo);
        }
        else
        {
            HarvestTotalsChanged(harvestLevelModeInfo);
        }
    }

    private List<HarvestTargetElement> _playerTargetElements = new List<HarvestTargetElement>();
    private List<HarvestTargetElement> _bossTargetElements = new List<HarvestTargetElement>();

    private void InitialSetup(HarvestLevelModeInfo harvestLevelModeInfo)
    {
        // Clones copy the template's active state, so the template is active while cloning and
        // hidden again at the end.
        _TemplateElement.gameObject.SetActive(true);
        Dictionary<int, int> harvestTargets = harvestLevelModeInfo.HarvestTargets;

        while (_playerTargetElements.Count < harvestTargets.Count)
        {
            HarvestTargetElement spawned = Instantiate(_TemplateElement) as HarvestTargetElement;
            spawned.transform.parent = _PlayerElementGrid.transform;
            // Reparenting keeps the world scale, so the local scale is reset to match the grid.
            spawned.transform.localScale = Vector3.one;
            _playerTargetElements.Add(spawned);
        }

        while (_bossTargetElements.Count < harvestTargets.Count)
        {
            HarvestTargetElement spawned = Instantiate(_TemplateElement) as HarvestTargetElement;
            spawned.transform.parent = _BossElementGrid.transform;
            spawned.transform.localScale = Vector3.one;
            _bossTargetElements.Add(spawned);
        }

        // The counter i pairs the nth dictionary entry with the nth element of each list; a target
        // of 0 leaves that slot hidden.
        int i = 0;
        foreach (KeyValuePair<int, int> kvp in harvestTargets)
        {
            string gemIconSpriteName = GemUtils.GetHarvestGemIconSpriteName(kvp.Key);
            _playerTargetElements[i].Setup(kvp.Key, harvestTargets[kvp.Key]);
            _playerTargetElements[i].gameObject.SetActive(harvestTargets[kvp.Key] > 0);

            _bossTargetElements[i].Setup(kvp.Key, harvestTargets[kvp.Key]);
            _bossTargetElements[i].gameObject.SetActive(harvestTargets[kvp.Key] > 0);
            i++;
        }
        _TemplateElement.gameObject.SetActive(false);

        _gridsNeedUpdate = true;
        HasBeenSetup = true;
    }

    public void HarvestTotalsChanged(HarvestLevelModeInfo harvestLevelModeInfo)
    {
        Dictionary<int, int> harvestTargets = harvestLevelModeInfo.HarvestTargets;
        // PlayerId 0 selects the player row; any other id selects the boss row.
        List<HarvestTargetElement> targetElements = _currentPlayer.PlayerId == 0 ? _playerTargetElements : _bossTargetElements;
        int i = 0;
        foreach (KeyValuePair<int, int> kvp in harvestTargets)
        {
            // Only values are updated here, so this relies on the dictionary keeping the same keys
            // in the same order as at setup.
            targetElements[i].SetValue(kvp.Value);
            i++;
        }
    }

    private void UpdateSelectedGlow()
    {
        _PlayerSelectedGlow.gameObject.SetActive(_currentPlayer.PlayerId == 0);
        _BossSelectedGlow.gameObject.SetActive(_currentPlayer.PlayerId != 0);
    }

    public void Cleanup()
    {
        if (_PlayerElementGrid == null || _BossElementGrid == null || _TemplateElement == null)
            return;

        // Destroy is deferred, so the children are still attached afterwards; DetachChildren then
        // unparents all of them, including the template.
        for (int i = _PlayerElementGrid.transform.childCount - 1; i >= 0; i--)
        {
            Transform t = _PlayerElementGrid.transform.GetChild(i);
            if (t.gameObject != _TemplateElement.gameObject)
            {
                Destroy(t.gameObject);
            }
        }
        _PlayerElementGrid.transform.DetachChildren();
        _playerTargetElements.Clear();

        // The template is reparented because DetachChildren also removed it.
        _TemplateElement.transform.parent = _PlayerElementGrid.transform;
        _TemplateElement.transform.localScale = Vector3.one;
        _TemplateElement.transform.localPosition = Vector3.zero;


        for (int i = _BossElementGrid.transform.childCount - 1; i >= 0; i--)
        {
            Transform t = _BossElementGrid.transform.GetChild(i);
            if (t.gameObject != _TemplateElement.gameObject)
            {
                Destroy(t.gameObject);
            }
        }
        _BossElementGrid.transform.DetachChildren();
        _bossTargetElements.Clear();

        HasBeenSetup = false;
        _gridsNeedUpdate = true;
    }

    private bool _gridsNeedUpdate;
    private void Update()
    {
        if (_gridsNeedUpdate)
        {
            // Repositioning is requested here rather than at setup, so it happens at most once per
            // frame after any number of changes.
            _BossElementGrid.repositionNow = true;
            _PlayerElementGrid.repositionNow = true;
            _gridsNeedUpdate = false;
        }
    }
}
