/*
 * Keeps a player's running score by reacting to board events. Removals, matches, valid swaps and
 * special-gem activations each map to points, and every nonzero award is added to the total. Each
 * award is then announced as a ScoreChangedEvent on the event hub, with the player, the award, the
 * new total, a position and a color. Match scores also depend on a chain counter that
 * ChainEndedEvent advances and TurnCompleteEvent resets, so those events must arrive in board
 * order. Clone copies only the total into a new controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using Match3;

public class ScoreController {
	/// <summary>
	/// Because this is zero, the per-gem part of a match score adds nothing, and so does a normal
	/// gem removed by a special action.
	/// </summary>
	private const int GEM_REMOVAL_SCORE = 0;
	private const int NUKE_AND_LINE_SPECIAL_SCORE = 1250;
	private const int NUKE_AND_AREA_SCORE = 1750;
	private const int NUKE_AND_NUKE_SCORE = 2500;
	private const int BLOCKER_SCORE = 50;
	private const int GLUMP_SCORE = 500;
	private const int HERO_MODE_SCORE = 2000;
	private const int LINE_AND_LINE_SCORE = 750;
	private const int LINE_AND_AREA_SCORE = 1500;
	private const int AREA_AND_AREA_SCORE = 2000;

	private Dictionary<GemType, int> _specialGemActivationScores;
	/// <summary>
	/// Indexed by gem count minus one, capped at five gems: 3 gems give 100, 4 give 200, and 5 or
	/// more give 500.
	/// </summary>
	private readonly int[] BONUS_FOR_GEMS_IN_MATCH = new int[] {0, 0, 100, 200, 500};
	/// <summary>
	/// Indexed by the current chain, capped at index 5: chain 0 gives 0, chain 2 gives 100, and
	/// chain 7 gives 1000.
	/// </summary>
	private readonly int[] CHAIN_BONUSES = new int[] {0, 50, 100, 200, 400, 1000};

	private SlightlyProtectedInt _score = new SlightlyProtectedInt();
	/// <summary>
	/// Set to a ended chain's index plus one and reset to 0 on TurnCompleteEvent; only match
	/// scoring reads it.
	/// </summary>
	private int _currentChain = 0;
	private readonly EventHub _eventHub;
	private readonly Player _player;

	public int TotalScore {
		get { return _score.Value; }
	}

	public ScoreController(Player player, EventHub eventHub)
	{
		_player = player;
		_eventHub = eventHub;
        InitialiseSpecialGemActivationScore();
    }

	/// <summary>
	/// Copies the total only. The copy's chain counter starts at 0, and its events go to the new
	/// hub under the new player.
	/// </summary>
	public ScoreController Clone(Player newPlayer, EventHub newEventHub)
	{
		ScoreController result = new ScoreController(newPlayer, newEventHub);
		result._score.Value = TotalScore;
		return result;
	}

    /// <summary>
    /// AREA reuses GLUMP_SCORE's value of 500. Types missing from this table score 0 when
    /// activated.
    /// </summary>
    private void InitialiseSpecialGemActivationScore () {
        _specialGemActivationScores = new Dictionary<GemType, int>
        {
            {GemType.HORIZONTAL_CLEARER, 250},
            {GemType.VERTICAL_CLEARER, 250},
            {GemType.AREA, GLUMP_SCORE},
            {GemType.NUKE, 1000}
        };
    }

	/// <summary>
	/// The first matching subtype decides the score. ChainEndedEvent and TurnCompleteEvent only
	/// move the chain counter, and any event scoring zero emits nothing.
	/// </summary>
	public void OnBoardChangedEvent(ModelChangedEvent modelChangedEvent) {
		int scoreToAdd = 0;
		CommonTypes.Vector2Int position = CommonTypes.Vector2Int.Zero;
		GemColor gemColor = GemColor.NOT_APPLICABLE;

		if (modelChangedEvent is GemRemovedEvent) {
			GemRemovedEvent removedEvent = (GemRemovedEvent)modelChangedEvent;
			scoreToAdd = GetScoreForRemovedEvent(removedEvent);
			position = removedEvent.GemPosition;
			gemColor = removedEvent.RemovedGemInfo.Color;
		} else if (modelChangedEvent is GemsMatchedEvent) {
			GemsMatchedEvent matchEvent = (GemsMatchedEvent)modelChangedEvent;
			scoreToAdd = GetScoreForMatchEvent(matchEvent);

			position = matchEvent.GemPositions.Average();
			gemColor = matchEvent.GemColor;
		} else if (modelChangedEvent is GemSwapEvent) {
			GemSwapEvent swapEvent = (GemSwapEvent)modelChangedEvent;
			scoreToAdd = GetScoreForSwappedEvent(swapEvent);
			// Swaps carry no color, so gemColor stays NOT_APPLICABLE for their score event.
			position = swapEvent.MainGemInfo.Position;
		} else if (modelChangedEvent is SpecialGemActivatedEvent) {
			SpecialGemActivatedEvent specialGemEvent = (SpecialGemActivatedEvent)modelChangedEvent;
			scoreToAdd = GetScoreForSpecialGemActivatedEvent(specialGemEvent);
			position = specialGemEvent.Position;
		} else if (modelChangedEvent is ChainEndedEvent) {
			// New chain index has been sent
			ChainEndedEvent chainEndedEvent = (ChainEndedEvent)modelChangedEvent;
			// After chain n ends, later matches get chain n+1's bonus. For example, after chain 0
			// ends, the next match earns CHAIN_BONUSES[1], which is 50.
			_currentChain = chainEndedEvent.ChainIndex + 1;
		} else if (modelChangedEvent is TurnCompleteEvent) {
			_currentChain = 0;
		}
		
		if (scoreToAdd != 0) {
			_score.Value += scoreToAdd;
			_eventHub.EmitEvent(new Match3.ScoreChangedEvent(_player, scoreToAdd, _score.Value, position, gemColor));
		}
	}

	private int GetScoreForSpecialGemActivatedEvent(SpecialGemActivatedEvent specialGemEvent) {
		int scoreToAdd;
		// TryGetValue leaves 0 for a type not in the table, so that activation scores nothing.
		_specialGemActivationScores.TryGetValue(specialGemEvent.GemInfo.Type, out scoreToAdd);
		return scoreToAdd;
	}

	private int GetScoreForMatchEvent(GemsMatchedEvent matchEvent) {
		int scoreToAdd = matchEvent.Gems.Count * GEM_REMOVAL_SCORE;

		// Worked example: 3 gems give min(5,3) = 3, index 2, bonus 100; 7 gems give min(5,7) = 5,
		// index 4, bonus 500. At least one gem is needed, since the index is count minus one.
		int gemsInMatchBonusIndex = Math.Min(BONUS_FOR_GEMS_IN_MATCH.Length, matchEvent.Gems.Count);
		scoreToAdd += BONUS_FOR_GEMS_IN_MATCH[gemsInMatchBonusIndex - 1];

		// For example, chain 3 gives 200, so a 4-gem match then scores 200 + 200 = 400. Any chain
		// of 5 or more gives 1000.
		int chainBonusIndex = Math.Min(CHAIN_BONUSES.Length - 1, _currentChain);
		scoreToAdd += CHAIN_BONUSES[chainBonusIndex];

		return scoreToAdd;
	}

	private int GetScoreForRemovedEvent(GemRemovedEvent removedEvent) {
		int scoreToAdd = 0;

		switch (removedEvent.RemovedGemInfo.Type) {
		// A normal gem scores only for the three hero mode causes, at 2000 each. Every other cause
		// yields 0.
		case GemType.NORMAL:
			if (removedEvent.Cause == GemRemovedEvent.CauseOfRemoval.SpecialGemAction) {
				// Remove zero score for a special gem action as the gem has already earned score with the special gem activation
				scoreToAdd = GEM_REMOVAL_SCORE;
			}
			else if (removedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HeroMode1 ||
			         removedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HeroMode2 ||
			         removedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HeroMode3) {
				// Add score for hero mode gems removed
				scoreToAdd = HERO_MODE_SCORE;
			}

			break;
		case GemType.GLUMP:
			scoreToAdd = GLUMP_SCORE;
			break;
		case GemType.BLOCKER_1_LIFE:
		case GemType.BLOCKER_2_LIVES:
		case GemType.BLOCKER_3_LIVES:
		case GemType.BLOCKER_4_LIVES:
		case GemType.BLOCKER_5_LIVES:
			scoreToAdd = BLOCKER_SCORE;
			break;
		// Any other type, including special gems, scores 0 on removal; their points come from
		// activation and swap events instead.
		default:
			break;
		}

		return scoreToAdd;
	}

	private int GetScoreForSwappedEvent(GemSwapEvent swapEvent) {
		if (swapEvent.SwapType != GemSwapEvent.GemSwapType.VALID_SWAP) {
			return 0;
		}

		int tempScoreToAdd = 0;
		// Either GemInfo may be null, so the list holds one or two gems. With one gem, All and Any
		// test only that gem.
		List<GemInfo> swappedGems = new List<GemInfo>();
		if (swapEvent.MainGemInfo != null) {
			swappedGems.Add(swapEvent.MainGemInfo);
		}
		if (swapEvent.SecondaryGemInfo != null) {
			swappedGems.Add(swapEvent.SecondaryGemInfo);
		}
		
		// Nukes are checked first: nuke with nuke gives 2500, with a line clearer 1250, and with
		// an area gem 1750. A nuke with any other type falls through the switch and scores 0.
		if (swappedGems.Any(gem => gem.Type == GemType.NUKE)) {
			if (swappedGems.All(gem => gem.Type == GemType.NUKE)) {
				tempScoreToAdd = NUKE_AND_NUKE_SCORE;
			}
			else {
				// Reached only when some gem is not a nuke, since All failed, so First always
				// finds one.
				GemType otherGemType = swappedGems.First(gem => gem.Type != GemType.NUKE).Type;
				switch (otherGemType) {
				case GemType.HORIZONTAL_CLEARER:
				case GemType.VERTICAL_CLEARER:
					tempScoreToAdd = NUKE_AND_LINE_SPECIAL_SCORE;
					break;
				case GemType.AREA:
					tempScoreToAdd = NUKE_AND_AREA_SCORE;
					break;
				}
			}
		}
		else if (swappedGems.Any(gem => gem.Type == GemType.AREA)) {
			// Without a nuke, any area gem scores: two area gems give 2000, and an area gem with
			// anything else gives 1500, whatever the other type is.
			if (swappedGems.All(gem => gem.Type == GemType.AREA)) {
				tempScoreToAdd = AREA_AND_AREA_SCORE;
			} else {
				tempScoreToAdd = LINE_AND_AREA_SCORE;
			}
		}
		else if (swappedGems.All(gem => gem.Type == GemType.HORIZONTAL_CLEARER ||
		                                            gem.Type == GemType.VERTICAL_CLEARER)) {
			// Two line clearers in any horizontal or vertical mix, or a lone one, give 750. Two
			// normal gems reach no branch and score 0.
			tempScoreToAdd = LINE_AND_LINE_SCORE;
		}

		return tempScoreToAdd;
	}
}
