/*
 * Maps language codes to gettext plural formulas, each a function from a count to the index of the
 * plural form in a translation; find looks a code up case-insensitively and returns null on a
 * miss, which I18NPluralRule answers with oneOther.
 */
using System;
using System.Collections.Generic;

namespace I18NTranslations
{
	/// <summary>
	/// The plural-form formulas of the gettext catalogues, by language code.
	/// </summary>
	public static class PluralForms
	{
		public static readonly Func<int, int> oneOther = n => n != 1 ? 1 : 0;

		private static readonly Func<int, int> single = n => 0;
		/// <summary>
		/// Both 0 and 1 take form 0, so "0 items" uses the singular form.
		/// </summary>
		private static readonly Func<int, int> zeroOrOne = n => n > 1 ? 1 : 0;
		/// <summary>
		/// Form 0 is for counts ending in 1 except 11 (1, 21), form 1 for endings 2 to 4 outside
		/// the teens (22), form 2 for the rest; 12 gives 2 because 12 % 100 lies in the teens.
		/// </summary>
		private static readonly Func<int, int> slavic = n => n % 10 == 1 && n % 100 != 11 ? 0 : n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 10 || n % 100 >= 20) ? 1 : 2;
		private static readonly Func<int, int> westSlavic = n => n == 1 ? 0 : n >= 2 && n <= 4 ? 1 : 2;

		/// <summary>
		/// The comparer lets "pt-br" and "PT-BR" find the same entry.
		/// </summary>
		private static readonly Dictionary<string, Func<int, int>> forms = new Dictionary<string, Func<int, int>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "ja", single }, { "ko", single }, { "zh", single }, { "vi", single }, { "th", single }, { "id", single }, { "ms", single },
			{ "fr", zeroOrOne }, { "pt-BR", zeroOrOne }, { "tr", zeroOrOne },
			{ "ru", slavic }, { "uk", slavic }, { "be", slavic }, { "sr", slavic }, { "hr", slavic }, { "bs", slavic },
			{ "cs", westSlavic }, { "sk", westSlavic },
			{ "pl", n => n == 1 ? 0 : n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 10 || n % 100 >= 20) ? 1 : 2 },
			{ "lt", n => n % 10 == 1 && n % 100 != 11 ? 0 : n % 10 >= 2 && (n % 100 < 10 || n % 100 >= 20) ? 1 : 2 },
			{ "lv", n => n % 10 == 1 && n % 100 != 11 ? 0 : n != 0 ? 1 : 2 },
			{ "ro", n => n == 1 ? 0 : n == 0 || (n % 100 > 0 && n % 100 < 20) ? 1 : 2 },
			{ "sl", n => n % 100 == 1 ? 0 : n % 100 == 2 ? 1 : n % 100 == 3 || n % 100 == 4 ? 2 : 3 },
			{ "ar", n => n == 0 ? 0 : n == 1 ? 1 : n == 2 ? 2 : n % 100 >= 3 && n % 100 <= 10 ? 3 : n % 100 >= 11 ? 4 : 5 },
		};

		/// <summary>
		/// The formula for this language code, null when the catalogue uses none listed here.
		/// </summary>
		public static Func<int, int> find(string isoCode)
		{
			forms.TryGetValue(isoCode, out Func<int, int> form);
			return form;
		}
	}
}
