using System.Text;

namespace Saving
{
	/// <summary>
	/// A reversible scramble of the save text. Each printable ASCII character (space to '~') is
	/// rotated within that range by an amount that cycles 1..modulus with its position; every other
	/// character (newlines, non-ASCII) is kept, so the result stays valid text of the same length.
	/// Unscramble with the same modulus gives the input back.
	/// </summary>
	public class SimpleScrambler
	{
		private const int FIRST = 32;
		private const int RANGE = 95;

		private readonly int _modulus;

		public SimpleScrambler(int modulus)
		{
			_modulus = modulus < 1 ? 1 : modulus;
		}

		public string Scramble(string text)
		{
			return Rotate(text, 1);
		}

		public string Unscramble(string text)
		{
			return Rotate(text, -1);
		}

		private string Rotate(string text, int direction)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c >= FIRST && c < FIRST + RANGE)
				{
					int shift = (i % _modulus + 1) * direction;
					int rotated = ((c - FIRST + shift) % RANGE + RANGE) % RANGE;
					c = (char)(FIRST + rotated);
				}
				result.Append(c);
			}
			return result.ToString();
		}
	}
}
