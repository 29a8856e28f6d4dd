/// <summary>
/// A collectable character (tweak data "Moshlings" / its name): the art it uses, its name and bio,
/// and the collection set it belongs to.
/// </summary>
public class Moshling
{
	protected TweakAutoRegister _tweakAutoRegister;

	public Moshling(string name)
	{
		Name = name;
		AssetName = name;
		DisplayName = name;
		BioDescription = name;
		_tweakAutoRegister = new TweakAutoRegister(this, "Moshlings", name);
	}

	public string Name { get; private set; }

	[InspectorValue("AssetName", "Name of the art (texture and bundle) of this moshling")]
	public string AssetName { get; private set; }

	[InspectorValue("DisplayName", "Name shown to the player")]
	public string DisplayName { get; private set; }

	[InspectorValue("BioDescription", "Key of the bio text: MOSHLING_BIO_ followed by this in capitals")]
	public string BioDescription { get; private set; }

	[InspectorValue("CollectionSet", "The collection set the moshling belongs to")]
	public int CollectionSet { get; private set; }
}
