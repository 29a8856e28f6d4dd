/*
 * Makes normal gems take their colours one by one from a fixed list, ignoring the colour asked
 * for, and throws once the list runs out. All other gem types go to the base factory unchanged.
 */
using System;
using System.Collections.Generic;

namespace Match3
{
	public class PredictableNormalGemFactory : DefaultGemFactory
	{
		private readonly IEnumerator< GemColor > _gemColorGenerator;

		public PredictableNormalGemFactory( List<GemColor> gemColors, Random random, int numberOfGemsColorsAvailable ) : base( random, numberOfGemsColorsAvailable )
		{
			_gemColorGenerator = gemColors.GetEnumerator();
		}

		public override Gem CreateGem( GemType gemType, GemColor gemColor )
		{
			if( gemType == GemType.NORMAL )
			{
				if( !_gemColorGenerator.MoveNext() )
				{
					throw new InvalidOperationException( "Ran out of gems in the PredictableNormalGemFactory" );
				}
				return base.CreateGem( GemType.NORMAL, _gemColorGenerator.Current );
			}
			return base.CreateGem( gemType, gemColor );
		}
	}
}
