/*
 * Builds gem objects from a requested type and colour, giving each gem an id from a counter owned
 * by this factory instance. Types that carry a colour get a random one when the caller passes
 * NOT_APPLICABLE, while several combination types take the colour as given. Random colours and
 * random super gem types both draw on the one injected Random, so the order of calls changes which
 * values come out. CreateRandomSuperGem picks a type first and then goes through CreateGem.
 */
using System;

namespace Match3 {
    public class DefaultGemFactory : IGemFactory {
        private int _numberOfGemColoursAvailable;
        private readonly Random _random;
        /// <summary>
        /// This is the next id to hand out. Because CreateGem post-increments it, the first gem
        /// gets 0, the second 1, and so on.
        /// </summary>
        private int _highestGemID = 0;
        /// <summary>
        /// This is the pool for GetRandomSuperGemType. The draw uses the array length, so adding an
        /// entry widens the pick range.
        /// </summary>
        private GemType[] _superGemTypes = new GemType[] { GemType.HORIZONTAL_CLEARER, GemType.VERTICAL_CLEARER, GemType.NUKE, GemType.AREA };
        public DefaultGemFactory(Random random, int numberOfGemColoursAvailable) {
            _random = random;
            _numberOfGemColoursAvailable = numberOfGemColoursAvailable;
        }

        public virtual Gem CreateGem(GemType gemType, GemColor gemColor) {
            Gem gem;
            // The id is taken before the switch, so a request that reaches the default case and
            // throws still uses up an id and leaves a gap.
            var id = _highestGemID++;
            switch (gemType) {
                case GemType.NORMAL:
                    // NOT_APPLICABLE means a colour must be chosen: it is replaced by a random
                    // colour, and any other colour is kept. The clearers, AREA, BOMB,
                    // EXTRA_MATCHES and GLUMP types repeat this pattern.
                    gem = new NormalGem((gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id);
                    break;

                case GemType.HORIZONTAL_CLEARER:
                    gem = new HorizontalClearerGem((gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id);
                    break;

                case GemType.VERTICAL_CLEARER:
                    gem = new VerticalClearerGem((gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id);
                    break;

                // Droppable, blocker, unmatchable and glump types take a count argument, and the
                // number in the type name is passed straight through. For example, BLOCKER_3_LIVES
                // gives 3.
                case GemType.DROPPABLE_1:
                    gem = new DroppableGem(1, id);
                    break;

                case GemType.DROPPABLE_2:
                    gem = new DroppableGem(2, id);
                    break;

                case GemType.DROPPABLE_3:
                    gem = new DroppableGem(3, id);
                    break;

                case GemType.DROPPABLE_MOSHLING:
                    gem = new DroppableMoshlingGem(id);
                    break;

                case GemType.WALL:
                    gem = new WallGem(id);
                    break;

                case GemType.NUKE:
                    // NUKE ignores gemColor and always gets a random colour.
                    gem = new NukeGem(id, GetRandomGemColor());
                    break;

                case GemType.AREA:
                    // The third argument is 3 here and 5 for SUPER_AREA, which builds the same
                    // AreaGem class without randomising the colour.
                    gem = new AreaGem((gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id, 3);
                    break;

                case GemType.BLOCKER_1_LIFE:
                    gem = new BlockerGem(1, id);
                    break;

                case GemType.BLOCKER_2_LIVES:
                    gem = new BlockerGem(2, id);
                    break;

                case GemType.BLOCKER_3_LIVES:
                    gem = new BlockerGem(3, id);
                    break;

                case GemType.BLOCKER_4_LIVES:
                    gem = new BlockerGem(4, id);
                    break;

                case GemType.BLOCKER_5_LIVES:
                    gem = new BlockerGem(5, id);
                    break;

                case GemType.BOMB:
                    gem = new BombGem((gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id);
                    break;

                case GemType.CREEP:
                    gem = new CreepGem(1, id);
                    break;

                case GemType.CREEP_SPAWNER:
                    gem = new CreepSpawner(id);
                    break;

                case GemType.UNMATCHABLE:
                    gem = new UnmatchableGem(1, id);
                    break;

                case GemType.UNMATCHABLE_2_LIVES:
                    gem = new UnmatchableGem(2, id);
                    break;

                case GemType.UNMATCHABLE_3_LIVES:
                    gem = new UnmatchableGem(3, id);
                    break;

                case GemType.EXTRA_MATCHES:
                    gem = new ExtraMatchesGem((gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, 1, id);
                    break;

                case GemType.DIG_TARGET:
                    gem = new DigTargetGem(id);
                    break;

                case GemType.DIG_VICTORY:
                    gem = new DigVictoryGem(id);
                    break;

                case GemType.ROCK:
                    gem = new RockGem(id);
                    break;

                case GemType.SMALL_SUPER_MERGE:
                    gem = new SmallSuperMergeGem(id);
                    break;

                case GemType.MEDIUM_SUPER_MERGE:
                    gem = new MediumSuperMergeGem(id);
                    break;

                case GemType.LARGE_SUPER_MERGE:
                    gem = new LargeSuperMergeGem(id);
                    break;

                case GemType.LARGEST_SUPER_MERGE:
                    gem = new LargestSuperMergeGem(id);
                    break;

                // CROSS_CLEARER, AREA_NUKE, AREA_ROW, SUPER_AREA and NUKE_ROWCOL pass gemColor
                // unchanged, so a NOT_APPLICABLE colour reaches the gem as is.
                case GemType.CROSS_CLEARER:
                    gem = new CrossClearerGem(gemColor, id);
                    break;

                case GemType.AREA_NUKE:
                    gem = new AreaNukeGem(gemColor, id);
                    break;

                case GemType.AREA_ROW:
                    gem = new AreaRowClearerGem(gemColor, id);
                    break;

                case GemType.SUPER_AREA:
                    gem = new AreaGem(gemColor, id, 5);
                    break;

                case GemType.SUPER_NUKE:
                    gem = new SuperNukeGem(id);
                    break;

                case GemType.NUKE_ROWCOL:
                    gem = new SuperNukeColRowGem(gemColor, id);
                    break;

                case GemType.HOME_TARGET:
                    gem = new HomeVictoryGem(id);
                    break;

                case GemType.GLUMP:
                    gem = new GlumpGem(1, (gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id);
                    break;

                case GemType.GLUMP_2_LIVES:
                    gem = new GlumpGem(2, (gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id);
                    break;

                case GemType.GLUMP_3_LIVES:
                    gem = new GlumpGem(3, (gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id);
                    break;

                case GemType.GLUMP_4_LIVES:
                    gem = new GlumpGem(4, (gemColor == GemColor.NOT_APPLICABLE) ? GetRandomGemColor() : gemColor, id);
                    break;

                // Any GemType without a case throws here instead of returning null, so this method
                // never hands back a null gem.
                default:
                    throw new NotImplementedException(String.Format("Tried to create unimplemented gem {0}, color {1}", gemType, gemColor));
            }

            return gem;
        }

        private GemColor GetRandomGemColor() {
            // Adding 1 to the draw means index 0 of Defines.GemColorValues is never picked. The
            // colour count must keep the shifted index inside that array.
            return Defines.GemColorValues[_random.GetNextInt(0, _numberOfGemColoursAvailable) + 1];
        }

        public Gem CreateRandomSuperGem(GemColor gemColor) {
            // The given colour applies when the pick is a clearer or AREA and the colour is not
            // NOT_APPLICABLE. A NUKE pick gets a random colour either way.
            return CreateGem(GetRandomSuperGemType(), gemColor);
        }

        public GemType GetRandomSuperGemType() {
            var rndIndex = _random.GetNextInt(0, _superGemTypes.Length);
            return _superGemTypes[rndIndex];
        }
    }
}
