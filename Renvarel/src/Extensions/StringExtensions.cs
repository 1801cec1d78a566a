using System;
using System.Text;

namespace Renvarel.Extensions
{
	public static class StringExtensions
	{
		/// <summary>
		/// Returns null for null input, or for whitespace-only input when removal is on; with
		/// removal off, "ab cd" keeps its space and becomes "Ab Cd".
		/// </summary>
		public static string ToPascal(this string value, bool removeNonAlphaNumeric = true)
		{
			if (value is null || (removeNonAlphaNumeric && string.IsNullOrWhiteSpace(value)))
				return null;

			if (value.Length == 0)
				return value;

			var sBuilder = new StringBuilder(value);
			sBuilder[0] = char.ToUpperInvariant(sBuilder[0]);

			for (int i = 0; i < sBuilder.Length; i++)
			{
				char c = sBuilder[i];

				// Delete whitespace and non-alphanumeric characters to facilitate conversion into valid C# property names.
				if (char.IsWhiteSpace(c) || !char.IsLetterOrDigit(c))
				{
                    if (removeNonAlphaNumeric)
                    {
                        sBuilder.Remove(i, 1);
                        // Steps back so the character that moved into position i is examined on
                        // the next pass.
                        i--;
                    }
                    
					if (i < sBuilder.Length - 1 && char.IsLetter(sBuilder[i + 1]))
					{
						sBuilder[i + 1] = char.ToUpperInvariant(sBuilder[i + 1]);
						// Skips the character just capitalised so the rule for two capitals does
						// not lowercase it again.
						i++;
					}
					continue;
				}

                // A lowercase character followed by an uppercase one marks the start of a new word, keep the uppercase character.
                if (i < sBuilder.Length - 1 && char.IsLower(c) && char.IsUpper(sBuilder[i + 1]))
                {
					// Skips the uppercase letter that starts the new word so it keeps its case.
					i++;
					continue;
				}

                // If there are two uppercase characters after each other, the first should not be uppercase (IDHash to IdHash).
				// A capital followed by a lowercase letter begins a new word and keeps its case.
				if (i > 0 && char.IsLetter(sBuilder[i - 1]) && char.IsUpper(c)
					&& !(i < sBuilder.Length - 1 && char.IsLower(sBuilder[i + 1])))
				{
					// Lowercases a capital that follows a letter, e.g. the D of "IDHash", giving
					// "IdHash".
					sBuilder[i] = char.ToLowerInvariant(c);
					continue;
				}

                // If the previous character is a number, make the character uppercase, since it is the beginning of a new word.
				if (i > 0 && char.IsNumber(sBuilder[i - 1]) && char.IsLower(c))
					sBuilder[i] = char.ToUpperInvariant(c);
			}

			return sBuilder.ToString();
		}
	}
}
