namespace Saving
{
	/// <summary>
	/// Marks a type that owns save slots. The type must declare
	/// <c>public static void RegisterSaveSlots()</c>; SaveManager finds every such type and calls it
	/// once, before the first load, so the static saveables exist before anything reads them.
	/// </summary>
	public interface IRegistersSaveSlots
	{
	}
}
