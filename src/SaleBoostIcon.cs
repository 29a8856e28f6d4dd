/*
 * Shows a count for one boost type and animates changes to it. The parameterless UpdateQuantity
 * reads the current count from the boost manager, after GetResourceBoostType maps the enum to a
 * boost class, and writes it straight to the label. The overload with an amount plays a particle
 * effect that flies from the origin transform to this icon. It then adds the amount to the stored
 * count while the label container briefly grows and shrinks back.
 */
using UnityEngine;

public class SaleBoostIcon : MonoBehaviour 
{
	public Match3.BoostType _BoostTypeEnum;

	public UILabel _CountLabel;
	public GameObject _CountLabelContainer;

	public GameObject _flyingParticlesPrefab;

	/// <summary>
	/// Count shown in the label: UpdateQuantity() overwrites it, and UpdateLabel adds to it.
	/// </summary>
	int _quantity = 0;

	public void UpdateQuantity(int amount, Transform origin)
	{
		_flyingParticlesPrefab.gameObject.SetActive(true);
		// Converts the origin's world position into this icon's local space, so the effect starts
		// there and flies to the local origin at (0, 0, -100).
		var localSpacePos = transform.InverseTransformPoint(origin.position);
		localSpacePos.z = -100;

		var midPoint = new Vector3(0f, 0f, -100f);

		// The first delegate applies the amount through UpdateLabel, and the second deactivates
		// the particle object again.
		_flyingParticlesPrefab.GetComponent<FlyingParticleEffect>().Fly(localSpacePos, midPoint, 1000, delegate(FlyingParticleEffect effect)
		{
			UpdateLabel(amount);
		}, delegate(FlyingParticleEffect effect)
		{
			_flyingParticlesPrefab.SetActive(false);
		}, true, 0.1f, 1f);
	}

	void UpdateLabel(int amount)
	{
		var normalSize = new Vector3(1,1,1);
		var biggerSize = new Vector3(1.6f,1.6f,1f);
		
		GoTweenChain chain = new GoTweenChain();
		chain.append(new GoTween(_CountLabelContainer.transform, 0.1f, 
			new GoTweenConfig().scale(biggerSize, false),
			delegate(AbstractGoTween obj)
			{
				// Runs in the completion callback of the 0.1 s grow tween, so the new number
				// appears at full size before the 0.2 s shrink; e.g. a count of 3 plus an amount
				// of 2 shows 5.
				_quantity += amount;
				_CountLabel.FormatFromLocaKey(_quantity);
			}));
		chain.append(new GoTween(_CountLabelContainer.transform, 0.2f, 
			new GoTweenConfig().scale(normalSize, false)));
		
		chain.play();
	}

	public void UpdateQuantity()
	{
		_quantity = SingletonBehaviour<Match3.BoostManager>.Instance.GetCountForBoost(GetResourceBoostType(_BoostTypeEnum));
		_CountLabel.FormatFromLocaKey(_quantity);
	}

	static System.Type GetResourceBoostType(Match3.BoostType boostTypeEnum)
	{
		switch (boostTypeEnum)
		{
		case Match3.BoostType.EXTRA_TURNS:
			return typeof(Match3.ExtraMovesBoost);
		case Match3.BoostType.EXTRA_TIME:
			return typeof(Match3.ExtraTimeBoost);
		case Match3.BoostType.TELEPORT:
			return typeof(Match3.TeleportBoost);
		case Match3.BoostType.SHUFFLE:
			return typeof(Match3.ReshuffleBoost);
		case Match3.BoostType.FREEZE_TIME:
			return typeof(Match3.StopTimeBoost);
		case Match3.BoostType.SUPER_BOOST:
			return typeof(Match3.SuperGemBoost);
		case Match3.BoostType.HAMMER:
			return typeof(Match3.HammerBoost);
		case Match3.BoostType.PERSISTENT_SHIELD:
			return typeof(Match3.PersistentShieldBoost);
		case Match3.BoostType.LOCK_TILE:
			return typeof(Match3.LockTileBoost);
		default:
			// Any BoostType value without a case above ends here.
			throw new System.InvalidOperationException("Boost button has boost type enum set to invalid value " + boostTypeEnum);
		}
	}
}
