/*
 * A tutorial stage that limits board touches to the stage's highlighted tiles while the player
 * uses a boost, cuts a hole in the background around those tiles, and can show a prompting finger
 * on a single tile. The constructor blocks touches and sets the limits. Activate gives touches
 * back once the stage is fully shown, and Cleanup removes the limits.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonTypes;

/*
		A tutorial element that asks the player to use a boost but pauses the level beforehand
	*/

public class UseBoostTutorial : TextTutorialView
{
		/// <summary>
		/// Board coordinates parsed in pairs from the stage's HighlitTiles list.
		/// </summary>
		List<Vector2Int> _highlightTiles;
	
		public UseBoostTutorial(TutorialStageData tutorialStage) : base(tutorialStage)
		{
				_highlightTiles = GetTilePositions(tutorialStage.HighlitTiles);
				// it is possible that there's no game touch manager (who deals with input)
				if (GameTouchManager.Instance != null) {
						GameTouchManager.Instance.AlwaysTakeTouches = true;				
				}
				GameTouchManager.Instance.StopHandlingTouches();
				// Passes an empty list, not null, until Activate sets the real restriction.
				Match3Controller.Instance.SetTileTouchRestrictions(new List<Vector2Int>(), null);
				
				// The finger appears only for exactly one tile, when the stage allows a hand
				// prompt, and only for triggers tied to touching the board or using a boost. It
				// appears 1.5 seconds later.
				if (_highlightTiles.Count == 1 && !tutorialStage.HideHandPrompt) {
						if (tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.BOARD_PIECE_SELECT ||
								tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.BOOST_USED ||
								tutorialStage.StageEndTrigger == TutorialStageData.TutorialStageEndTrigger.BOOST_ABOUT_TO_BE_USED)
						{
								UnityEngine.Vector3 tileBoundsInThisSpace = GetTileBoundsInThisSpace(_highlightTiles[0], Match3Controller.Instance.GameView, TutorialView.Instance.transform);	
								TutorialView.Instance.ShowPromptFingerAfterDelay(tileBoundsInThisSpace, 1.5f);
						}
				}
		}
	
		public override void Activate () 
		{ 
				base.Activate();
				List<Vector2Int> highlightTiles = _highlightTiles;
				
				// With no tiles, null is passed instead of an empty list, unlike the constructor.
				if (_highlightTiles.Count == 0) {
						highlightTiles = null;
				}
				
				GameTouchManager.Instance.StartHandlingTouches();
				Match3Controller.Instance.SetTileTouchRestrictions(highlightTiles, null);
		}
		
		public override void Cleanup ()
		{
				base.Cleanup();
				if (Match3Controller.Instance != null) {
						Match3Controller.Instance.SetTileTouchRestrictions(null, null);
				}
		}
		
		public override void SetupBG (TutorialBG tutorialBG)
		{
				// Start values lie at opposite board corners, so any tile between 0 and 8 replaces
				// them. topLeft ends with the smallest x and largest y, and bottomRight with the
				// largest x and smallest y.
				Vector2Int topLeft = new Vector2Int(8,0);
				Vector2Int bottomRight = new Vector2Int(0,8);
			
				foreach (Vector2Int p in _highlightTiles) {
						// Find extremes
						if (p.x < topLeft.x) {
								topLeft.x = p.x;
						}

						if (p.x > bottomRight.x) {
								bottomRight.x = p.x;
						}

						if (p.y > topLeft.y) {
								topLeft.y = p.y;
						}
				
						if (p.y < bottomRight.y) {
								bottomRight.y = p.y;
						}
				}

				Vector3 boundsMin = GetTileBoundsInThisSpace(topLeft, Match3Controller.Instance.GameView, TutorialView.Instance.transform);
				Vector3 boundsMax = GetTileBoundsInThisSpace(bottomRight, Match3Controller.Instance.GameView, TutorialView.Instance.transform);
				
				Vector2 tileDimensions = GetTileDimensionsInThisSpace(topLeft, Match3Controller.Instance.GameView, TutorialView.Instance.transform);
				
				// Tile positions are tile centres, so the rect is pushed back by half a tile and
				// widened by one tile. For example, tiles two apart across make a rect three tiles
				// wide.
				Rect rect = new Rect(boundsMin.x - (tileDimensions.x * 0.5f),  boundsMin.y - (tileDimensions.y * 0.5f), boundsMax.x - boundsMin.x + tileDimensions.x, boundsMax.y - boundsMin.y + tileDimensions.y);
				tutorialBG.Setup(rect, MeshUtils.HoleEdgeType.GRADIENT);		
		}
	
		protected List<Vector2Int> GetTilePositions(List<int> numberList)
		{
				var tilePositions = new List<Vector2Int>();
		 	 	if (numberList != null)
		 	 	{
		 			 	// Values are read as (x, y) pairs, so [3,4,5,6] gives (3,4) and (5,6). An
		 			 	// odd trailing value is dropped by the integer division, and null gives an
		 			 	// empty list.
		 			 	int numPositions = numberList.Count / 2;
		 			 	for (int i = 0; i < numPositions; ++i) 
		 			 	{
		       		 		Vector2Int pos = new Vector2Int(numberList[i * 2], numberList[i * 2 + 1]);
		        		 	tilePositions.Add(pos);
		        	}
		 	 	}
		 	 return tilePositions;
		}
}
