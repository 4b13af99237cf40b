using System;
using I18NTranslations;

/// <summary>
/// The gettext plural rule of one language: Evaluator turns a count into the index of the plural
/// form in the translation file.
/// </summary>
public class I18NPluralRule
{
	public readonly string isoCode;

	public readonly Func<int, int> Evaluator;

	private I18NPluralRule(string isoCode, Func<int, int> evaluator)
	{
		this.isoCode = isoCode;
		Evaluator = evaluator;
	}

	/// <summary>
	/// Looks up the full code first ("pt-BR"), then its language part ("pt"). Unknown languages get
	/// the English rule: one form for 1, another for every other count.
	/// </summary>
	public static I18NPluralRule getPluralRule(string isoCode)
	{
		string code = (isoCode ?? "en").Replace('_', '-');
		Func<int, int> evaluator = PluralForms.find(code);
		if (evaluator == null && code.IndexOf('-') > 0)
			evaluator = PluralForms.find(code.Substring(0, code.IndexOf('-')));
		return new I18NPluralRule(isoCode, evaluator ?? PluralForms.oneOther);
	}
}
