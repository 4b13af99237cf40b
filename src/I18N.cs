using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Enkapsuliert den Zugriff auf Übersetzungen in ihre Zielsprache. Unterstützt die
/// umgekehrte Indexierung, um Original- und Übersetzungstext einander zuzuordnen.
/// Die Übersetzungstabellen müssen entsprechend der gewählten Zielsprache im
/// GNU-gettext-Format geladen sein.
/// </summary>
public class I18N
{
	private I18N()
	{
		// Do not instantiate
	}

	/// <summary>
	/// Instanz für statische Methoden
	/// </summary>
	private static I18N instance;

	/// <summary>
	/// Liefert die Instanz dieser Klasse. Wird die Instanz gewünscht und gibt es
	/// sie nicht, wird aus einer gewählten Systemsprache eine geladene Ressource.
	/// </summary>
	private static I18N Instance
	{
		get
		{
			if (instance == null)
			{
			    instance = new I18N();
			    // The language is loaded on first access using the current locale setting.
			    LoadLanguage(ScriptableSingleton<TranslationFileManager>.Instance.getTranslationFile(Settings.Instance.localeIsoCode));
			}
			return instance;
		}
	}

	/// <summary>
	/// Liefert die Instanz zum Aufruf der Übersetzungsausliefernden Methoden
	/// </summary>
	/// <returns></returns>
	public static I18N GetInstance()
	{
		return Instance;
	}

	private static Dictionary<string, string> textTable;

	private static Dictionary<string, Dictionary<int, string>> pluralTextTable;

	private static I18NPluralRule pluralRule;
	
	
	public static bool LoadLanguage(TranslationFileManager.TranslationFile translationFile)
	{
		if (translationFile == null)
		{
			// Without a translation file, English plural rules are used and both tables are
			// cleared, so lookups return the source text.
			return LoadLanguage("en", String.Empty);
		}
		
		return LoadLanguage(translationFile.isoCode, translationFile.getAbsolutePath());
	}

	/// <summary>
	/// Lädt sämtliche Texte einer neuer Sprache. Wenn die Ressourcendatei nicht
	/// vorhanden ist, gibt die Methode false zurück, true sonst.
	/// </summary>
	public static bool LoadLanguage(string isoCode, string filePath)
	{
		// Instanz erzeugen, falls noch nicht gemacht
		GetInstance();

		//Determine plural rule based on language
		pluralRule = I18NPluralRule.getPluralRule(isoCode);

		if (string.IsNullOrEmpty(filePath))
		{
			textTable = null;
			pluralTextTable = null;
			return false;
		}

		if (!File.Exists(filePath))
			return false;

		// The reader is closed only after parse returns. If parse throws, it is not closed here.
		var mo = new StreamReader(filePath);
		I18NFileParser.parse(mo, out textTable, out pluralTextTable);
		mo.Close();

		return true;
	}

	/// <summary>
	/// Liefert die übersetzte Version des angegebenen Textes
	/// </summary>
	/// <param name="context">Kontext für die Übersetzung.</param>
	/// <param name="text">Der zu übersetzende Text.</param>
	/// <returns>Die Übersetzung bzw. der Originaltext.</returns>
	public static string GetParticularString(string context, string text)
	{
		// The key is the context, a 0x04 separator, then the text, matching the parser's key
		// format.
		return GetStringDefault(context + I18NFileParser.CONTEXT_GLUE + text, text);
	}

	public static string GetParticularString(string context, string text, params object[] args)
	{
		return string.Format(GetParticularString(context, text), args);
	}

	/// <summary>
	/// Liefert den übersetzten Text, anhand des übergebenen Keys
	/// </summary>
	/// <param name="key">Text zum Auslesen der Übersetzung, kann der Text im Orginalstring sein</param>
	/// <returns>Liefert den übersetzten Text. Liefert den Key, falls kein Wert
	/// gefunden wird</returns>
	public static string GetString(string key)
	{
		return GetStringDefault(key, key);
	}

	/// <summary>
	/// Liefert den übersetzten Text, anhand des übergebenen Keys
	/// </summary>
	/// <param name="key">Text zum Auslesen der Übersetzung, kann der Text im Orginalstring sein</param>
	/// <param name="defaultMessage">default message, wenn die Übersetzung nicht gefunden wird</param>
	/// <returns>Liefert den übersetzten Text. Liefert den Key, falls kein Wert
	/// gefunden wird</returns>
	private static string GetStringDefault(string key, string defaultMessage)
	{
        if (key != null && textTable != null)
		{
			string translation = null;
			// After the key itself, the plain default text is tried. A context lookup can
			// therefore fall back to a translation without context. Empty translations count as
			// missing.
			if (textTable.TryGetValue(key, out translation) || (key != defaultMessage && defaultMessage != null && textTable.TryGetValue(defaultMessage, out translation)))
			{
				if (translation.Length > 0)
					return translation;
			}
		}
		if (defaultMessage == null)
		{
			return string.Empty;
		}
		return defaultMessage;
	}

	public static string GetString(string key, params object[] args)
	{
		return string.Format(GetString(key), args);
	}

	/// <summary>
	/// Liefert den übersetzten Text, anhand des Übergebenen Keys in Abhängigkeit von N
	/// </summary>
	private static string GetRawPluralString(string key, string defaultMessage, string pluralKey, int n)
	{
	    //Uberpruefen, ob Werte gueltig sind
        if (key != null && pluralKey != null && pluralTextTable != null && pluralRule != null && pluralTextTable.ContainsKey(key +";" + pluralKey))
		{
			//Dictionary vorbereiten
			var translations = pluralTextTable [key + ";" + pluralKey];
			//Aus Regel anhand von n den Index ermitteln
			var index = pluralRule.Evaluator(n);
		    //Ergebnis versuchen
		    string result;
		    if (translations.TryGetValue(index, out result))
		    {
		        return result;
		    }
		}
        //Wenn es Text in der Einzahl ist, Originaltext zurueckgeben
        if (n == 1)
        {
            //Originaltext
            return defaultMessage;
        }
        //Ansonsten Plural-Form zurueckgeben
        return pluralKey;
	}

	/// <summary>
	/// Ermittelt aus plural Übersetzung anhand von n
	/// </summary>
	/// <param name="key">Text zum Auslesen der Übersetzung, kann der Text im Orginalstring sein</param>
	/// <param name="pluralKey">der Text im Plural zum Auslesen der Übersetzung</param>
	/// <param name="n">Anzahl von Dingen</param>
	/// <returns>Übersetzung im Plural mit n</returns>
	public static string GetPluralString(string key, string pluralKey, int n)
	{
		// The result is formatted with n as {0}, so the text can include the count.
		return String.Format(GetRawPluralString(key, key, pluralKey, n), n);
	}

	/// <summary>
	/// Ermittelt aus plural Übersetzung anhand von n
	/// </summary>
	/// <param name="context">Kontext für die Übersetzung.</param>
	/// <param name="key">Text zum Auslesen der Übersetzung, kann der Text im Orginalstring sein</param>
	/// <param name="pluralKey">der Text im Plural zum Auslesen der Übersetzung</param>
	/// <param name="n">Anzahl von Dingen</param>
	/// <returns>Übersetzung im Plural mit n</returns>
	public static string GetParticularPluralString(string context, string key, string pluralKey, int n)
	{
		return String.Format(
			GetRawPluralString(context + I18NFileParser.CONTEXT_GLUE + key, key, pluralKey, n),
			n
		);
	}

    /// <summary>
    /// Ermittelt aus plural Übersetzung anhand von n
    /// </summary>
    /// <param name="key">Text zum Auslesen der Übersetzung, kann der Text im Orginalstring sein</param>
    /// <param name="pluralKey">der Text im Plural zum Auslesen der Übersetzung</param>
    /// <param name="n">Anzahl von Dingen</param>
    public static string GetPluralString(string key, string pluralKey, int n, params object[] args)
    {
        if (args != null)
        {
            return string.Format(GetRawPluralString(key, key, pluralKey, n), args);
        }
        return GetString(key, pluralKey, n);
    }
    
	/// <summary>
	/// Ermittelt aus plural Übersetzung anhand von n
	/// </summary>
	/// <param name="context">Kontext für die Übersetzung.</param>
	/// <param name="key">Text zum Auslesen der Übersetzung, kann der Text im Orginalstring sein</param>
	/// <param name="pluralKey">der Text im Plural zum Auslesen der Übersetzung</param>
	/// <param name="n">Anzahl von Dingen</param>
	public static string GetParticularPluralString(string context, string key, string pluralKey, int n, params object[] args)
	{
		if (args != null)
		{
			return string.Format(
				GetRawPluralString(context + I18NFileParser.CONTEXT_GLUE + key, key, pluralKey, n),
				args
				);
		}
		return GetString(key, pluralKey, n);
	}
}
