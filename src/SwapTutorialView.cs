/*
 * Runs a swap tutorial in which the player must swap two given board tiles while the highlighted
 * tiles stay clickable. The constructor acts only when exactly four swap values are given, as two
 * x,y pairs. It then shows a swap finger and focus corners between the tiles and stops touch
 * handling, so no touch is taken yet. Activate restarts touch handling and limits touches to the
 * two tiles, and Cleanup lifts all limits.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonTypes;

public class SwapTutorialView: TextTutorialView
{
	private List<Vector2Int> _tiles;
	private List<Vector2Int> _highlightTiles;
	public SwapTutorialView(TutorialStageData tutorialStage) : base(tutorialStage)
	{
		// With any other count, both tile lists stay null.
		if (tutorialStage.SwapTiles.Count == 4)
		{
			_highlightTiles = GetTilePositions(tutorialStage.HighlitTiles);
			// Swap values [x1, y1, x2, y2], such as [2,3,2,4], give tiles (2,3) and (2,4).
			Vector2Int tile1Pos = new Vector2Int(tutorialStage.SwapTiles[0], tutorialStage.SwapTiles[1]);
			Vector2Int tile2Pos = new Vector2Int(tutorialStage.SwapTiles[2], tutorialStage.SwapTiles[3]);
			if(SingletonBehaviour<GameTouchManager>.Instance != null)
			{
				SingletonBehaviour<GameTouchManager>.Instance.AlwaysTakeTouches = true;
			}
			// convert coord to be in the space of this gameObject

			Vector3 outPos1 = GetTileBoundsInThisSpace(tile1Pos, SingletonBehaviour<Match3Controller>.Instance.GameView, SingletonBehaviour<TutorialView>.Instance.transform);
			Vector3 outPos2 = GetTileBoundsInThisSpace(tile2Pos, SingletonBehaviour<Match3Controller>.Instance.GameView, SingletonBehaviour<TutorialView>.Instance.transform);

			_tiles = new List<Vector2Int>{tile1Pos, tile2Pos };
			// An empty allowed list with null clickable tiles is sent until Activate sets the real
			// limits.
			SingletonBehaviour<Match3Controller>.Instance.SetTileTouchRestrictions(new List<Vector2Int>(), null);
			SingletonBehaviour<TutorialView>.Instance.ShowSwapFinger(outPos1, outPos2);
			SingletonBehaviour<TutorialView>.Instance.ShowFocusCorners(outPos1, outPos2);
			SingletonBehaviour<GameTouchManager>.Instance.StopHandlingTouches();
		}
	}
	
	public override void Activate()
	{
		base.Activate();

		List<Vector2Int> clickable = _highlightTiles;
		
		// Null is passed instead of an empty list when nothing is highlighted.
		if(_highlightTiles.Count == 0)
			clickable = null;
		
		SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
		SingletonBehaviour<Match3Controller>.Instance.SetTileTouchRestrictions(_tiles, clickable);
	}
	
	public override void SetupBG(TutorialBG tutorialBG)
	{
		// The corners start at (8,0) and (0,8) and are narrowed to the highlighted tiles: the
		// top-left takes the smallest x and largest y, the bottom-right the largest x and smallest
		// y.
		Vector2Int tlTile = new Vector2Int(8, 0);
		Vector2Int brTile = new Vector2Int(0, 8);
		foreach(Vector2Int pos in _highlightTiles)
		{
			if(pos.x < tlTile.x)
				tlTile.x = pos.x;
			if(pos.x > brTile.x)
				brTile.x = pos.x;
			if(pos.y > tlTile.y)
				tlTile.y = pos.y;
			if(pos.y < brTile.y)
				brTile.y = pos.y;
		}
		
		Vector3 outPos = GetTileBoundsInThisSpace(tlTile, SingletonBehaviour<Match3Controller>.Instance.GameView, SingletonBehaviour<TutorialView>.Instance.transform);
		Vector3 outPosBR = GetTileBoundsInThisSpace(brTile, SingletonBehaviour<Match3Controller>.Instance.GameView, SingletonBehaviour<TutorialView>.Instance.transform);
		Vector2 dimension = GetTileDimensionsInThisSpace(tlTile, SingletonBehaviour<Match3Controller>.Instance.GameView, SingletonBehaviour<TutorialView>.Instance.transform);
		// Positions are tile centres, so the rect starts half a tile before the top-left centre
		// and spans one extra tile.
		float x = outPos.x - dimension.x * 0.5f;
		float y = outPos.y - dimension.y * 0.5f;
		float width = outPosBR.x - outPos.x + dimension.x;
		float height = outPosBR.y - outPos.y + dimension.y;
		Rect holeRect = new Rect(x, y, width, height);

		tutorialBG.Setup(holeRect, MeshUtils.HoleEdgeType.GRADIENT);
	}
	
	/// <summary>
	/// Pairs values in order, so [3,4,5,1] gives (3,4) and (5,1); a trailing odd value is dropped,
	/// and null gives an empty list.
	/// </summary>
	protected List<Vector2Int> GetTilePositions(List<int> numberList)
	{
		List<Vector2Int> returnList = new List<Vector2Int>();
		
		if (numberList != null)
		{
			int numPairs = numberList.Count / 2;
			
			for (int idx = 0; idx < numPairs; idx++)
			{
				Vector2Int pos = new Vector2Int(numberList[idx * 2], numberList[idx * 2 + 1]);
				returnList.Add(pos);
			}
		}
		
		return returnList;
	}

	public override void Cleanup()
	{
		base.Cleanup();
		// Skipped when the controller no longer exists.
		if(SingletonBehaviour<Match3Controller>.Instance != null)
		{
			SingletonBehaviour<Match3Controller>.Instance.SetTileTouchRestrictions(null, null);
		}
	}
}
