/*
 * Holds the board's particle-effect prefabs, set in the inspector, and lists every one that is
 * set. AllEffects finds them by reflection over the public instance fields, so a new public
 * ParticleSystem field is picked up without changing the method. Fields left empty are skipped,
 * and the list's order follows whatever order reflection returns the fields in.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The board's particle effects, one prefab per effect (and per gem colour where the effect is
/// coloured). Tiles and jellies take copies from the object pools made for these prefabs.
/// </summary>
public class FXMaster : MonoBehaviour
{
	/// <summary>
	/// A field without a colour suffix is one effect used for every gem colour.
	/// </summary>
	public ParticleSystem _BananaExplosion;
	public ParticleSystem _BlockJellyClear;
	public ParticleSystem _BlockerClear;
	public ParticleSystem _ChestOpen;
	public ParticleSystem _ConveyorBeltParticles;
	public ParticleSystem _CreepExplode;
	public ParticleSystem _CreepIdle;
	public ParticleSystem _CreepSpawnerRebuild;
	/// <summary>
	/// Coloured effects come as _Color1 to _Color6, one prefab per gem colour.
	/// </summary>
	public ParticleSystem _GlumpDeath_Color1;
	public ParticleSystem _GlumpDeath_Color2;
	public ParticleSystem _GlumpDeath_Color3;
	public ParticleSystem _GlumpDeath_Color4;
	public ParticleSystem _GlumpDeath_Color5;
	public ParticleSystem _GlumpDeath_Color6;
	public ParticleSystem _GlumpDoorRebuild;
	public ParticleSystem _GlumpHelmetDestroyed;
	public ParticleSystem _GlumpHelmetHit;
	public ParticleSystem _IceExplode;
	public ParticleSystem _JellyBubbleActivation_Color1;
	public ParticleSystem _JellyBubbleActivation_Color2;
	public ParticleSystem _JellyBubbleActivation_Color3;
	public ParticleSystem _JellyBubbleActivation_Color4;
	public ParticleSystem _JellyBubbleActivation_Color5;
	public ParticleSystem _JellyBubbleActivation_Color6;
	public ParticleSystem _JellyBubbleCreation;
	public ParticleSystem _JellyBubbleIdle_Color1;
	public ParticleSystem _JellyBubbleIdle_Color2;
	public ParticleSystem _JellyBubbleIdle_Color3;
	public ParticleSystem _JellyBubbleIdle_Color4;
	public ParticleSystem _JellyBubbleIdle_Color5;
	public ParticleSystem _JellyBubbleIdle_Color6;
	public ParticleSystem _JellyExplosion_Color1;
	public ParticleSystem _JellyExplosion_Color2;
	public ParticleSystem _JellyExplosion_Color3;
	public ParticleSystem _JellyExplosion_Color4;
	public ParticleSystem _JellyExplosion_Color5;
	public ParticleSystem _JellyExplosion_Color6;
	public ParticleSystem _JellyIdleShine;
	public ParticleSystem _JellyPinoExplosion;
	public ParticleSystem _JellyRainbowExplode;
	public ParticleSystem _JellyRainbowIdle;
	public ParticleSystem _JellyStreakActivation_Color1;
	public ParticleSystem _JellyStreakActivation_Color2;
	public ParticleSystem _JellyStreakActivation_Color3;
	public ParticleSystem _JellyStreakActivation_Color4;
	public ParticleSystem _JellyStreakActivation_Color5;
	public ParticleSystem _JellyStreakActivation_Color6;
	public ParticleSystem _JellySuperAreaStreakActivation_Color1;
	public ParticleSystem _JellySuperAreaStreakActivation_Color2;
	public ParticleSystem _JellySuperAreaStreakActivation_Color3;
	public ParticleSystem _JellySuperAreaStreakActivation_Color4;
	public ParticleSystem _JellySuperAreaStreakActivation_Color5;
	public ParticleSystem _JellySuperAreaStreakActivation_Color6;
	public ParticleSystem _JellySuperBubbleActivation_Color1;
	public ParticleSystem _JellySuperBubbleActivation_Color2;
	public ParticleSystem _JellySuperBubbleActivation_Color3;
	public ParticleSystem _JellySuperBubbleActivation_Color4;
	public ParticleSystem _JellySuperBubbleActivation_Color5;
	public ParticleSystem _JellySuperBubbleActivation_Color6;
	/// <summary>
	/// Only a _Color1 variant of this effect is declared.
	/// </summary>
	public ParticleSystem _JellySuperNukeActivation_Color1;
	public ParticleSystem _JellySuperStreakActivation_Color1;
	public ParticleSystem _JellySuperStreakActivation_Color2;
	public ParticleSystem _JellySuperStreakActivation_Color3;
	public ParticleSystem _JellySuperStreakActivation_Color4;
	public ParticleSystem _JellySuperStreakActivation_Color5;
	public ParticleSystem _JellySuperStreakActivation_Color6;
	public ParticleSystem _MergeExplosion;
	public ParticleSystem _RockClear;
	public ParticleSystem _TrappedClear;
	public ParticleSystem _UnMatchableExplosion;

	/// <summary>
	/// Every effect prefab that is set.
	/// </summary>
	public List<ParticleSystem> AllEffects()
	{
		// A new list on every call, so callers can change it without touching the prefabs.
		List<ParticleSystem> effects = new List<ParticleSystem>();
		// Only public instance fields are scanned; a private or static field, or a property, would
		// not be listed.
		foreach (FieldInfo field in typeof(FXMaster).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// The "as" cast gives null for a field of another type, so such a field is skipped
			// instead of throwing.
			ParticleSystem effect = field.GetValue(this) as ParticleSystem;
			// Unity's != also treats an unassigned or destroyed object reference as null, so those
			// drop out here.
			if (effect != null)
			{
				effects.Add(effect);
			}
		}
		return effects;
	}
}
