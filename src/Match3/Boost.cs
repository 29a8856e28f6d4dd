using System;
namespace Match3
{
	/// <summary>
	/// A boost usable in game play.
	/// </summary>
	public abstract class Boost
	{
		//return type used for metrics packing
		public abstract Type GetResourceType();
		/// <summary>
		/// Whether pressing the boost button again cancels this boost.
		/// </summary>
		public abstract bool WillBoostButtonCancel();
		public abstract BoostManager.BoostSource GetBoostSource();
	}
}
