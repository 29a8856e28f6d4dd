/*
 * Explodes the special gem at once, then shakes each child gem and explodes it after a delay that
 * grows with its distance from the special gem. Children with no view finish immediately. Each
 * finished child calls its own callback, and the completion action fires once the finished count
 * equals the number of children.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Match3;

public class SuperNukeJellyAnimation : MonoBehaviour
{	
	BoardView.SpecialGemEventHolder _specialGemHolder;
	BoardView _boardView;
	bool _needsSetup = false;
	int _finishCount;
	System.Action _completeAction = ()=>{};
	Dictionary<GemRemovedEvent, bool> _explosionFinished = new Dictionary<GemRemovedEvent, bool>();

    private const float DELAY_PER_ROW = 0.3f;
    private const float INITIAL_DELAY = 0.7f;
	
	void OnDestroy()
	{
		_specialGemHolder = null;
		_boardView = null;	
	}
	
	public void Setup(BoardView.SpecialGemEventHolder specialGemHolder, BoardView boardView, System.Action completeAction)
	{
		_specialGemHolder = specialGemHolder;
		_boardView = boardView;
		if(completeAction != null)
		{
			_completeAction = completeAction;
		}
		_needsSetup = true;
	}
	
	void Update()
	{
		if(_needsSetup)
		{
			_finishCount = 0;
			_needsSetup = false;

			GemView mainGemView = _boardView.GetGemViewForGem(_specialGemHolder.MainRemovedEvent.RemovedGemInfo.GemRef);
			// Unlike the other paths, this assumes the main gem has a view.
			mainGemView.Explode(_specialGemHolder.CompleteAction);

			foreach(GemRemovedEvent gemRemovedEvent in _specialGemHolder.ChildRemovedEvents)
			{
				GemView gemView = _boardView.GetGemViewForGem(gemRemovedEvent.RemovedGemInfo.GemRef);
				GemRemovedEvent gemRemovedEventStoreForCallback = gemRemovedEvent;
				// Every child is tracked, including those without a view, which finish at once
				// below.
				_explosionFinished.Add(gemRemovedEventStoreForCallback, false);
				if(gemView == null)
				{
					GemExplosionComplete(gemRemovedEventStoreForCallback);
					continue;
				}

                CommonTypes.Vector2Int posDifference = new CommonTypes.Vector2Int(System.Math.Abs(mainGemView.GemInfo.Position.x - gemRemovedEvent.RemovedGemInfo.Position.x), System.Math.Abs(mainGemView.GemInfo.Position.y - gemRemovedEvent.RemovedGemInfo.Position.y));
                // Delay is the smaller of the column and row distances times 0.3 plus 0.7. With
                // the main gem at (2,2) and a child at (5,3), the distances are 3 and 1, so the
                // delay is 1 × 0.3 + 0.7 = 1.0 seconds.
                float delay = System.Math.Min(posDifference.x, posDifference.y) * DELAY_PER_ROW + INITIAL_DELAY;
                gemView.Shake();

                StartCoroutine(ExplodeAfterDelay(delay, gemView, gemRemovedEventStoreForCallback));
			}
		}
	}

    IEnumerator ExplodeAfterDelay(float delay, GemView gem, GemRemovedEvent gemRemovedEvent)
    {
        // The gem shakes during this wait, since Shake is called before the coroutine starts.
        yield return new WaitForSeconds(delay);
        gem.Explode(() =>
        {
            GemExplosionComplete(gemRemovedEvent);
        });
    }
	
	void IncrementFinishCount()
	{
		++_finishCount;
		if(_finishCount == _specialGemHolder.ChildRemovedEvents.Count)
		{
			_completeAction();
		}
	}
	
	void GemExplosionComplete(GemRemovedEvent gemRemovedEvent)
	{
		_explosionFinished[gemRemovedEvent] = true;
		IncrementFinishCount();
		_specialGemHolder.ChildFinishedCallbacks[gemRemovedEvent]();
	}

}
