using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;


namespace Parkitect.UI    {
/// <summary>
/// Dropdown that allows changing the language of the game
/// </summary>
public class LanguageSelection : MonoBehaviour
{
	TMP_Dropdown dropdown;

	void Awake()
	{
		dropdown = GetComponent<TMP_Dropdown>();

		var currentTranslationFile = ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFile(Settings.Instance.localeIsoCode);

		int index = 0;
		int currentIndex = 0;

		foreach (var translationFile in ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFiles())
		{
			// Option order follows getTranslationFiles(), which onChangeLanguage relies on when
			// indexing by position.
			this.dropdown.options.Add(new TMP_Dropdown.OptionData(translationFile.languageName));

			if (translationFile == currentTranslationFile)
				currentIndex = index;

			index++;
		}

		// The value is set after the options exist; if the current file is not found, the first
		// entry (index 0) is selected.
		this.dropdown.RefreshShownValue();
		this.dropdown.value = currentIndex;
	}

	/// <summary>
	/// This event is called by the inspector when the dropdown's selection has changed
	/// </summary>
	public void onChangeLanguage(int languageIndex)
	{
		var translationFile = ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFiles()[languageIndex];

		// Reselecting the current language does nothing, so no reload happens.
		if (Settings.Instance.localeIsoCode == translationFile.isoCode)
			return;

		Settings.Instance.localeIsoCode = translationFile.isoCode;

		I18N.LoadLanguage(translationFile);

		EventManager.Instance.OnLocaleChanged.raise();
		
		// Reloads the campaign menu so UI built with the old language is rebuilt.
		SceneManager.LoadScene("campaignMenu");
	}
}

}
