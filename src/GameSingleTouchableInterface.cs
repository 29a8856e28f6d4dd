/// <summary>
/// Something that takes single touches from GameTouchManager. HandleSingleTouchBegan returns true
/// to claim the touch; only the claimer then gets its Moved, Ended or Canceled calls. Targets with
/// a higher touchPriority are asked first.
/// </summary>
public interface GameSingleTouchableInterface
{
	bool HandleSingleTouchBegan(GameTouch touch);

	void HandleSingleTouchMoved(GameTouch touch);

	void HandleSingleTouchEnded(GameTouch touch);

	void HandleSingleTouchCanceled(GameTouch touch);

	int touchPriority { get; }
}
