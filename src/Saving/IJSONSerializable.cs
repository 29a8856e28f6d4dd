namespace Saving
{
	/// <summary>
	/// Something that can be written as plain JSON values (numbers, strings, bools, lists and
	/// string-keyed dictionaries) and read back from what a JSON parser returns for them.
	/// </summary>
	public interface IJSONSerializable
	{
		void InitFromJSON(object deserializedJSON);
		object GetSerializableData();
	}
}
