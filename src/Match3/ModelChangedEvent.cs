namespace Match3
{
	using Match3.Customer;

	#if ENABLE_MOSHI
	using Moshi;
	[Polymorphic]
	#endif
	
	public abstract class ModelChangedEvent
	{
		protected ModelChangedEvent() { }
	}
}
