namespace Match3
{
	/// <summary>
	/// A game event, not a board change: the board views pass it on, so the frames after it (the
	/// level's end) are still shown.
	/// </summary>
	public class FinishedRecordingPlaybackEvent : GameChangedEvent
	{
		public FinishedRecordingPlaybackEvent() { }
	}
}
