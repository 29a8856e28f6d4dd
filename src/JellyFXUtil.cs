/*
 * Maps an FX type, gem type and gem colour to the object pool for one of the FXMaster's effect
 * prefabs, going through the container's GetPoolForObject. The checks run in a fixed order and the
 * first match returns, so order decides which effect wins. STREAK_ACTIVATION is keyed on colour
 * alone, and the gem-specific EXPLOSION branches must come before the generic EXPLOSION colour
 * switch. Combinations no branch covers throw NotImplementedException naming all three inputs.
 * JellyFX calls this both to fetch and to return a system, so the same inputs must give the same
 * pool.
 */
using System;
using UnityEngine;
using Match3;
using Object = UnityEngine.Object;

public static class JellyFXUtil
{
    /// <summary>
    /// Branch order is the rule set. For a given FX type, a specific gem-type test placed after a
    /// broader one for the same type would never be reached.
    /// </summary>
    public static ObjectPool GetObjectPoolForType(GameObjectPoolContainer gameObjectPoolContainer, FXMaster FXMaster, JellyFX.FXType type, GemType gemType, GemColor gemColor)
    {
        string format = "FXType : {0}, GemColour : {1}, GemType : {2}";
        // The message is built on every call, including calls that return normally, and only used
        // when a branch throws.
        string message = string.Format(format, type, gemColor, gemType);

        
        // Gem type is ignored here; only COLOR_1 to COLOR_6 are accepted and NOT_APPLICABLE
        // throws. Example: STREAK_ACTIVATION, VERTICAL_CLEARER, COLOR_3 gives the
        // _JellyStreakActivation_Color3 pool.
        if (type == JellyFX.FXType.STREAK_ACTIVATION)
        {
            switch (gemColor)
            {
                case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color1);
                case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color2);
                case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color3);
                case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color4);
                case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color5);
                case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color6);
                default: throw new NotImplementedException(message);
            }
        }
        // A coloured SUPER_AREA explosion picks its colour's variant; a colourless one
        // (NOT_APPLICABLE) falls back to the rainbow explosion.
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.SUPER_AREA)
        {
            switch (gemColor)
            {
            case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperBubbleActivation_Color1);
            case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperBubbleActivation_Color2);
            case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperBubbleActivation_Color3);
            case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperBubbleActivation_Color4);
            case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperBubbleActivation_Color5);
            case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperBubbleActivation_Color6);
            case GemColor.NOT_APPLICABLE: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyRainbowExplode);
            default: throw new NotImplementedException(message);
            }
        }
        // AREA_ROW explosions use the super-area-streak set, with the same rainbow fallback for
        // NOT_APPLICABLE.
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.AREA_ROW)
        {
            switch (gemColor)
            {
            case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperAreaStreakActivation_Color1);
            case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperAreaStreakActivation_Color2);
            case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperAreaStreakActivation_Color3);
            case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperAreaStreakActivation_Color4);
            case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperAreaStreakActivation_Color5);
            case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperAreaStreakActivation_Color6);
            case GemColor.NOT_APPLICABLE: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyRainbowExplode);
            default: throw new NotImplementedException(message);
            }
        }
        // CROSS_CLEARER explosions use the super-streak set, again with the rainbow fallback.
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.CROSS_CLEARER)
        {
            switch (gemColor)
            {
                case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperStreakActivation_Color1);
                case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperStreakActivation_Color2);
                case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperStreakActivation_Color3);
                case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperStreakActivation_Color4);
                case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperStreakActivation_Color5);
                case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperStreakActivation_Color6);
                case GemColor.NOT_APPLICABLE: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyRainbowExplode);
                default: throw new NotImplementedException(message);
            }

        }
        // A GLUMP explosion plays its colour's death effect; NOT_APPLICABLE uses the rainbow
        // explosion.
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.GLUMP)
        {
            switch (gemColor)
            {
                case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._GlumpDeath_Color1);
                case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._GlumpDeath_Color2);
                case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._GlumpDeath_Color3);
                case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._GlumpDeath_Color4);
                case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._GlumpDeath_Color5);
                case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._GlumpDeath_Color6);
                case GemColor.NOT_APPLICABLE: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyRainbowExplode);
                default: throw new NotImplementedException(message);
            }
            
        }
        // Plain GLUMP is tested before the armoured check, so it takes this branch whatever
        // IsArmouredGlumpGem returns for it.
        if(type == JellyFX.FXType.GLUMP_HIT && gemType == GemType.GLUMP)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._GlumpHelmetDestroyed);
        }
        // GLUMP_HIT for a gem type that is neither GLUMP nor armoured matches no later branch and
        // throws at the end.
        if(type == JellyFX.FXType.GLUMP_HIT && gemType.IsArmouredGlumpGem())
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._GlumpHelmetHit);
        }
        // Colour is ignored; every SUPER_NUKE explosion uses the Color1 activation prefab.
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.SUPER_NUKE)
        {
                return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperNukeActivation_Color1);
        }
        // All five blocker life counts share _BlockerClear regardless of colour.
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.BLOCKER_1_LIFE)
        {
                return gameObjectPoolContainer.GetPoolForObject(FXMaster._BlockerClear);
        }
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.BLOCKER_2_LIVES)
        {
                return gameObjectPoolContainer.GetPoolForObject(FXMaster._BlockerClear);
        }
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.BLOCKER_3_LIVES)
        {
                return gameObjectPoolContainer.GetPoolForObject(FXMaster._BlockerClear);
        }
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.BLOCKER_4_LIVES)
        {
                return gameObjectPoolContainer.GetPoolForObject(FXMaster._BlockerClear);
        }
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.BLOCKER_5_LIVES)
        {
                return gameObjectPoolContainer.GetPoolForObject(FXMaster._BlockerClear);
        }
        // Rock, creep, nuke, dig-target and unmatchable explosions each have one fixed prefab and
        // ignore colour.
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.ROCK)
        {
            return gameObjectPoolContainer.GetPoolForObject (FXMaster._RockClear);
        }
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.CREEP)
        {
            return gameObjectPoolContainer.GetPoolForObject (FXMaster._CreepExplode);
        }
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.NUKE)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyRainbowExplode);
        }
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.DIG_TARGET)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyPinoExplosion);
        }
        if(type == JellyFX.FXType.EXPLOSION && gemType == GemType.UNMATCHABLE)
        {
            return gameObjectPoolContainer.GetPoolForObject (FXMaster._UnMatchableExplosion);
            
        }
        // All four merge sizes share one explosion prefab.
        if (type == JellyFX.FXType.EXPLOSION && (gemType == GemType.SMALL_SUPER_MERGE || gemType == GemType.MEDIUM_SUPER_MERGE || gemType == GemType.LARGE_SUPER_MERGE || gemType == GemType.LARGEST_SUPER_MERGE))
        {
            return gameObjectPoolContainer.GetPoolForObject (FXMaster._MergeExplosion);
        }
        // Catch-all for every EXPLOSION not matched above, keyed on colour, with NOT_APPLICABLE
        // giving the banana explosion. Example: EXPLOSION, HORIZONTAL_CLEARER, COLOR_2 gives
        // _JellyExplosion_Color2. Every EXPLOSION request returns or throws here, so later
        // branches never see that type.
        if (type == JellyFX.FXType.EXPLOSION)
        {
            switch (gemColor)
            {
                case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyExplosion_Color1);
                case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyExplosion_Color2);
                case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyExplosion_Color3);
                case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyExplosion_Color4);
                case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyExplosion_Color5);
                case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyExplosion_Color6);
                case GemColor.NOT_APPLICABLE: return gameObjectPoolContainer.GetPoolForObject(FXMaster._BananaExplosion);
                default: throw new NotImplementedException(message);
            }
        }
        // Here EXPLOSION is a gem type, not the FX type, so this handles a bubble activation of an
        // EXPLOSION gem.
        if(type == JellyFX.FXType.BUBBLE_ACTIVATION && gemType == GemType.EXPLOSION)
        {
            switch (gemColor)
            {
                case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color1);
                case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color2);
                case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color3);
                case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color4);
                case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color5);
                case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color6);
                default: throw new NotImplementedException(message);
            }
        }
        // Clearer bubble activations reuse the streak-activation prefabs, so they match
        // STREAK_ACTIVATION for the same colour; other gem types fall through to the next test.
        if(type == JellyFX.FXType.BUBBLE_ACTIVATION)
        {
            if(gemType == GemType.VERTICAL_CLEARER  || gemType == GemType.HORIZONTAL_CLEARER)
            {
                switch (gemColor)
                {
                    case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color1);
                    case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color2);
                    case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color3);
                    case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color4);
                    case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color5);
                    case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyStreakActivation_Color6);
                        default: throw new NotImplementedException(message);
                }
            }
        }
        // AREA bubble activations share the EXPLOSION gem's prefabs; BUBBLE_ACTIVATION for any
        // other gem type reaches the final throw.
        if(type == JellyFX.FXType.BUBBLE_ACTIVATION && gemType == GemType.AREA)
        {
            switch (gemColor)
            {
                case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color1);
                case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color2);
                case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color3);
                case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color4);
                case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color5);
                case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleActivation_Color6);
                default: throw new NotImplementedException(message);
            }
        }
        // The only colour switch whose default returns instead of throwing: an AREA gem with
        // NOT_APPLICABLE or another colour gets the idle shine.
        if(gemType == GemType.AREA && type == JellyFX.FXType.IDLE)
        {
            switch (gemColor)
            {
                case GemColor.COLOR_1: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleIdle_Color1);
                case GemColor.COLOR_2: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleIdle_Color2);
                case GemColor.COLOR_3: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleIdle_Color3);
                case GemColor.COLOR_4: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleIdle_Color4);
                case GemColor.COLOR_5: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleIdle_Color5);
                case GemColor.COLOR_6: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleIdle_Color6);
                default: return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyIdleShine);
            }
        }
        // Any gem type gets the same idle shine.
        if(type == JellyFX.FXType.IDLE_SHINE)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyIdleShine);
        }
        // The CREEP case returns the same prefab as the general SLUDGE_EXPLODE branch further
        // down, so gem type does not change the result.
        if(type == JellyFX.FXType.SLUDGE_EXPLODE && gemType == GemType.CREEP)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._CreepExplode);
        }
        // Any gem type gets the same creation effect.
        if (type == JellyFX.FXType.SPECIAL_GEM_FORM)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyBubbleCreation);
        }
        // IDLE is covered only for AREA, NUKE and CREEP; any other gem type reaches the final
        // throw.
        if(gemType == GemType.NUKE && type == JellyFX.FXType.IDLE)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellyRainbowIdle);
        }
        if(gemType == GemType.CREEP && type == JellyFX.FXType.IDLE)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._CreepIdle);
        }
        // Uses the same prefab as a SUPER_NUKE explosion.
        if(type == JellyFX.FXType.RAINBOW_ACTIVATE)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._JellySuperNukeActivation_Color1);
        }
        if(type == JellyFX.FXType.TRAPPED_CLEAR)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._TrappedClear);
        }
        if(type == JellyFX.FXType.BLOCK_JELLY_CLEAR)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._BlockJellyClear);
        }
        // Shares the banana explosion with colourless generic explosions.
        if(type == JellyFX.FXType.FIREWORKS)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._BananaExplosion);
        }
        if(type == JellyFX.FXType.TREASURE)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._ChestOpen);
        }
        if(type == JellyFX.FXType.SLUDGE_EXPLODE)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._CreepExplode);
        }
        if(type == JellyFX.FXType.CREEP_SPAWNER_REBUILD)
        {
            return gameObjectPoolContainer.GetPoolForObject(FXMaster._CreepSpawnerRebuild);
        }
        
        // Reached for uncovered pairings such as IDLE or BUBBLE_ACTIVATION on unlisted gem types,
        // or GLUMP_HIT on non-glump gems; from JellyFX.PlayFX this surfaces before any system is
        // stored.
        throw new NotImplementedException(message);
    }
}
