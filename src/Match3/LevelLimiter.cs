/*
 * Limits how long a level can run, by elapsed time, by rounds or not at all, and reports a loss
 * through GameCompletionState. The base class ends the level on a failed reshuffle or when a bomb
 * counter reaches zero, the time limiter counts down in Update with a freeze boost that pauses it,
 * and the turn limiter spends one turn per round. Awards reopen a lost level by clearing the end
 * flag and resetting the state to INCOMPLETE.
 */
using System;
using Opencoding.CommandHandlerSystem;
using Match3;

namespace Match3
{
    public abstract class LevelLimiter
    {
        public enum EndedReason
        {
            NORMAL, RESHUFFLE_FAIL
        }

        /// <summary>
        /// Set when the level ends so the time countdown stops; awards clear it.
        /// </summary>
        protected bool _Ended;
        protected readonly EventHub _eventHub;
        
        public CommonTypes.GameCompletionState GameCompletionState { get; protected set; }
        public EndedReason ReasonForEnd { get; protected set; }

		public abstract void Update(float deltaTime);
		
		public abstract LevelLimiter Clone(EventHub newEventHub);

		public abstract int GetLevelLimiterValue();

        protected LevelLimiter(EventHub eventHub)
		{
            ReasonForEnd = EndedReason.NORMAL;
            _eventHub = eventHub;
		}

        protected void EndLevel()
        {
            this._Ended = true;
            GameCompletionState = CommonTypes.GameCompletionState.PLAYER_LOST;
        }

        public virtual void TurnEnded(Player player)
        {
        }

        public virtual void RoundEnded()
        {

        }

        public virtual void OnBoardChangedEvent(BoardChangedEvent boardChangedEvent)
        {
            if (boardChangedEvent is BoardReshuffleFailedEvent)
            {
                ReasonForEnd = EndedReason.RESHUFFLE_FAIL;
                // Ends with reason RESHUFFLE_FAIL so Game reports ReshuffleFailed instead of
                // running out of moves or time.
                EndLevel();
            }

            var asCounterEvent = boardChangedEvent as BombCounterChangedEvent;
            // A bomb counter at zero ends the level without changing ReasonForEnd.
            if (asCounterEvent != null && asCounterEvent.CounterValue == 0)
            {
                EndLevel();
            }
        }
    }

	public class NullLevelLimiter : LevelLimiter
	{
		public NullLevelLimiter(EventHub eventHub) 
			: base(eventHub)
		{
		}

		public override void Update(float deltaTime)
		{

		}

		public override LevelLimiter Clone(EventHub newEventHub)
		{
			return new NullLevelLimiter(newEventHub) {GameCompletionState = GameCompletionState };
		}
		public override int GetLevelLimiterValue()
		{
			return 0;
		}
	}

	public class TimeLevelLimiter : LevelLimiter
	{
		private float _timeToStop;

		public TimeLevelLimiter(EventHub eventHub, float timeLimit) 
			: base(eventHub)
		{
			TimeRemaining = timeLimit;
		}

        public float TimeRemaining { get; private set; }

        public override void Update(float deltaTime)
        {
            if (_Ended)
            {
				return; 
            }

			// While a freeze is active it absorbs the whole step, even when it expires partway:
			// with 0.1 frozen and a step of 0.3, the freeze ends and TimeRemaining stays as it
			// was.
			if(_timeToStop > 0)
			{
				_timeToStop -= deltaTime;
				if(_timeToStop <= 0)
				{
					_eventHub.EmitEventAndEndFrame(new StopTimeBoostChangedEvent(false), 2);
				}

				return;
			}

            TimeRemaining -= deltaTime;
            if (TimeRemaining <= 0 && !_Ended)
            {
                // Clamped so TimeRemaining never shows below zero.
                TimeRemaining = 0;
                EndLevel();
            }
        }

        public override LevelLimiter Clone(EventHub newEventHub)
        {
            var limiter = new TimeLevelLimiter(newEventHub, TimeRemaining);
            limiter.GameCompletionState = GameCompletionState;

            return limiter;
        }

		public override int GetLevelLimiterValue()
		{
			// Truncates toward zero, so 4.9 seconds left reports 4.
			return (int)TimeRemaining;
		}

		public void AwardExtraTime(float time, bool stopTime)
		{
			if(!stopTime)
			{
				TimeRemaining += time;
				_eventHub.EmitEventAndEndFrame(new ExtraTimeAwardedEvent(time), 2);
			}
			else
			{
				// Freeze time stacks with any freeze still running, and its two events share one
				// frame.
				_timeToStop += time;
				_eventHub.EmitEvent(new FreezeTimeBoostUsedEvent());
				_eventHub.EmitEvent(new StopTimeBoostChangedEvent(true));
				_eventHub.EndFrame(null, 2);
			}

			// Reopens a level the limiter had ended; other completion states stay as they are.
			_Ended = false;
			if (this.GameCompletionState == CommonTypes.GameCompletionState.PLAYER_LOST)
			{
				this.GameCompletionState = CommonTypes.GameCompletionState.INCOMPLETE;
			}
		}
	}
}

public class TurnLevelLimiter : LevelLimiter
{
    private SlightlyProtectedInt _turnsRemaining = new SlightlyProtectedInt();

	public TurnLevelLimiter(EventHub eventHub, float totalTurns) 
		: base(eventHub)
	{
		// Math.Round rounds halves to even, so 6.5 gives 6 and 7.5 gives 8.
		TurnsRemaining = (int)Math.Round(totalTurns);
	}
	
    public int TurnsRemaining
    {
        get
        {
            return _turnsRemaining.Value;
        }
        set
        {
            _turnsRemaining.Value = value;
        }
    }
	
	public override void Update(float deltaTime)
	{
	}

	public override LevelLimiter Clone(EventHub newEventHub)
	{
		var limiter = new TurnLevelLimiter(newEventHub, TurnsRemaining);
		limiter.GameCompletionState = GameCompletionState;

		return limiter;
	}

	public override void RoundEnded()
	{
	    TurnsRemaining--;
		// Only an exact hit on zero ends the level; with 1 turn left, the round end takes it to 0
		// and sets PLAYER_LOST.
		if (TurnsRemaining == 0) 
		{
			EndLevel();
		}
	}

	public override int GetLevelLimiterValue()
	{
		return TurnsRemaining;
	}
	
	public void AwardExtraTurns(int turns)
	{
		TurnsRemaining += turns;
		_eventHub.EmitEventAndEndFrame(new ExtraTurnsAwardedEvent(turns), 2);
		_Ended = false;
		if (this.GameCompletionState == CommonTypes.GameCompletionState.PLAYER_LOST)
		{
			this.GameCompletionState = CommonTypes.GameCompletionState.INCOMPLETE;
		}
	}

}
