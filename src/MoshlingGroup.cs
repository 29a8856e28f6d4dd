/// <summary>
/// A collection set of moshlings (tweak data "MoshlingGroups" / the set number): the prizes for
/// completing it and the key of its name.
/// </summary>
public class MoshlingGroup
{
	protected TweakAutoRegister _tweakAutoRegister;

	public MoshlingGroup(string groupId)
	{
		GroupId = groupId;
		GroupNameKey = string.Empty;
		_tweakAutoRegister = new TweakAutoRegister(this, "MoshlingGroups", groupId);
	}

	public string GroupId { get; private set; }

	[InspectorValue("CollectSoftPrize", "Soft currency paid for completing the set")]
	public int CollectSoftPrize { get; private set; }

	[InspectorValue("CollectHardPrize", "Hard currency paid for completing the set")]
	public int CollectHardPrize { get; private set; }

	[InspectorValue("GroupNameKey", "Localisation key of the set's description")]
	public string GroupNameKey { get; private set; }
}
