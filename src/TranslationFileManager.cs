/*
 * Asset-backed registry of the available translation files. Each entry pairs a language with its
 * file path, identifying codes and the name lists used for that language. Entries are appended in
 * registration order. Lookups scan the list in that order and return the first match, by ISO code,
 * Unity SystemLanguage, or Steam language code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class TranslationFileManager : ScriptableSingleton<TranslationFileManager>
{
    [Serializable]
    public class TranslationFile
    {
        public string languageName;
        public SystemLanguage systemLanguage;
        public string filePath;
        /// <summary>
        /// Can hold several codes separated by ';'; each one is matched separately by
        /// getTranslationFileBySteamCode.
        /// </summary>
        public string steamLanguageCode;
        public string isoCode;
        public string badWordFilterListName;

        public NameList forenamesFemale;
        public NameList forenamesMale;
        public NameList surnames;
        
        /// <summary>
        /// systemLanguage, steamLanguageCode and badWordFilterListName are not set here and keep
        /// their default values.
        /// </summary>
        public TranslationFile(string languageName, string isoCode, NameList forenamesFemale, NameList forenamesMale, NameList surnames, string filePath)
        {
            this.languageName = languageName;
            this.filePath = filePath;
            this.isoCode = isoCode;
            this.forenamesFemale = forenamesFemale;
            this.forenamesMale = forenamesMale;
            this.surnames = surnames;
        }

        public string getAbsolutePath()
        {
            // Paths can use the [STREAMING_ASSETS] placeholder, which is expanded at call time to
            // the platform's streaming assets folder.
            return filePath.Replace("[STREAMING_ASSETS]", Application.streamingAssetsPath);
        }
    }

    [SerializeField]
    private List<TranslationFile> translationFiles = new List<TranslationFile>();

    public void registerTranslationFile(string languageName, string isoCode, NameList forenamesFemale, NameList forenamesMale, NameList surnames, string filePath)
    {
        TranslationFile file = new TranslationFile(languageName, isoCode, forenamesFemale, forenamesMale, surnames, filePath);
        translationFiles.Add(file);
    }

    public TranslationFile getTranslationFile(string isoCode)
    {
        for (int i = 0; i < translationFiles.Count; i++)
        {
            if (translationFiles[i].isoCode == isoCode)
            {
                return translationFiles[i];
            }
        }

        // An unknown ISO code falls back to the first registered file. If the list is empty, this
        // index throws.
        return translationFiles[0];
    }

    public TranslationFile getTranslationFile(SystemLanguage systemLanguage)
    {
        for (int i = 0; i < translationFiles.Count; i++)
        {
            if (translationFiles[i].systemLanguage == systemLanguage)
            {
                return translationFiles[i];
            }
        }

        // Unlike the ISO lookup, a SystemLanguage with no match returns null.
        return null;
    }

    public TranslationFile getTranslationFileBySteamCode(string steamLanguageCode)
    {
        for (int i = 0; i < translationFiles.Count; i++)
        {
            // For example, an entry with "a;b" matches the code "b".
            if (translationFiles[i].steamLanguageCode.Split(';').Contains(steamLanguageCode))
            {
                return translationFiles[i];
            }
        }

        return null;
    }

    public ReadOnlyCollection<TranslationFile> getTranslationFiles()
    {
        // A read-only view of the live list, so later registrations show up in it.
        return translationFiles.AsReadOnly();
    }
}
