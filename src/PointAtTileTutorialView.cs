/*
 * Runs a tutorial stage that spotlights board tiles and limits which tiles accept touches. Tile
 * lists arrive as flat x,y integer pairs and are turned into grid positions. SetupBG cuts one
 * rectangular hole that spans all highlighted tiles, and Activate hands the swap tiles and
 * clickable tiles to the match-3 controller.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonTypes;

public class PointAtTileTutorialView : TextTutorialView
{
	private List<Vector2Int> _tiles;
	private List<Vector2Int> _highlightTiles;
	public PointAtTileTutorialView(TutorialStageData tutorialStage) : base(tutorialStage)
	{
		_highlightTiles = GetTilePositions(tutorialStage.HighlitTiles);

		_tiles = GetTilePositions(tutorialStage.SwapTiles);

		// The finger is shown only when a single tile is highlighted, and it points at that tile's
		// position in TutorialView space.
		if (_highlightTiles.Count == 1 && !tutorialStage.HideHandPrompt)
		{
			if(tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.UI_ELEMENT_PRESSED  || 
						 tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.SWAP ||
			   tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.BOOST_USED)
			{
				Vector3 outPos = GetTileBoundsInThisSpace(_highlightTiles[0], SingletonBehaviour<Match3Controller>.Instance.GameView, SingletonBehaviour<TutorialView>.Instance.transform);
				SingletonBehaviour<TutorialView>.Instance.ShowPromptFingerAfterDelay(outPos, 1.5f);
			}
		}
	}

	/// <summary>
	/// Reads values two at a time, so [3,4,5,1] gives (3,4) and (5,1); a trailing odd value is
	/// dropped, and null gives an empty list.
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

	public override void Activate()
	{
		base.Activate();

		List<Vector2Int> clickable = _highlightTiles;

		// An empty highlight list is passed as null rather than as an empty list.
		if(_highlightTiles.Count == 0)
			clickable = null;

		SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
		SingletonBehaviour<Match3Controller>.Instance.SetTileTouchRestrictions(_tiles, clickable);
	}

	public override void SetupBG(TutorialBG tutorialBG)
	{
		// The corners start wide so the loop can narrow them: the top-left keeps the smallest x
		// and largest y, the bottom-right the largest x and smallest y. Tiles (2,3) and (4,1) give
		// corners (2,3) and (4,1).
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
		// Tile positions are centres, so half a tile is taken off and one tile added; centres at x
		// 100 and 220 with 60-wide tiles give x 70 and width 180.
		float x = outPos.x - dimension.x * 0.5f;
		float y = outPos.y - dimension.y * 0.5f;
		float width = outPosBR.x - outPos.x + dimension.x;
		float height = outPosBR.y - outPos.y + dimension.y;
		Rect holeRect = new Rect(x, y, width, height);
		tutorialBG.Setup(holeRect, MeshUtils.HoleEdgeType.GRADIENT);
	}
}
