/*
 * Keeps an ordered list of area names; the constructor registers this object with a
 * TweakAutoRegister under "AreaOrderData" and "AreaOrder".
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaOrderData {

	[InspectorValue("_areaNames", "A list of all the areas in the game in order of unlocking")]
	private List<string> _areaNames;

	protected TweakAutoRegister _tweakAutoRegister;

	public AreaOrderData() {
		_tweakAutoRegister = new TweakAutoRegister(this, "AreaOrderData", "AreaOrder");
	}

	public List<string> AreaNames { get { return _areaNames; } }
}
