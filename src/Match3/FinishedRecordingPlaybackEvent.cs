namespace Match3
{
	/// <summary>
	/// Derives directly from ModelChangedEvent, not from BoardChangedEvent.
	/// </summary>
	public class FinishedRecordingPlaybackEvent : ModelChangedEvent
	{
		public FinishedRecordingPlaybackEvent() { }
	}
}
