namespace Match3
{

	#if ENABLE_MOSHI
	using Moshi;
	[Polymorphic]
	#endif
	
	public abstract class ModelChangedEvent
	{
		protected ModelChangedEvent() { }
	}
}
