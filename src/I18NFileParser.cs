using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Parser für Übersetzungsdateien im GNU-PO-Format
/// </summary>
public class I18NFileParser
{
    /// <summary>
    /// Kontext-Trennzeichen zum Verbinden zweier Kontext-Referenzen miteinander,
    /// falls ein Kontext als Modus verwendet wird.
    /// </summary>
    public const char CONTEXT_GLUE = '\x04';

    /// <summary>
    /// Einlesepuffer zum Lesen der PO-Datei.
    /// </summary>
    private string buffer;
    /// <summary>
    /// Zuletzt gefundener Key aus einer "msgid"-Zeile.
    /// </summary>
    private string stateKey;
    /// <summary>
    /// Zuletzt gelesener Index aus einer "msgstr[Index]"-Zeile.
    /// </summary>
    private int statePluralIndex;
    /// <summary>
    /// Zuletzt gefundener Key aus einer "msgid_plural"-Zeile.
    /// </summary>
    private string statePluralKey;
    /// <summary>
    /// Zuletzt gefundener Kontext für die Übersetzung.
    /// </summary>
    private string stateContext;
    /// <summary>
    /// Zwischenspeicher für eine Übersetzung in Pluralformen.
    /// </summary>
    private Dictionary<int, string> statePluralValue;

    /// <summary>
    /// Zuletzt gefundene Zeichenfolge aus einer "msgstr"-Zeile.
    /// </summary>
    private string stateValue;

    /// <summary>
    /// PO-Dateileser
    /// </summary>
    private readonly StreamReader reader;

    /// <summary>
    /// Datenbank für vom Zieltext im Plural abweichende Texte
    /// </summary>
    private readonly Dictionary<string, Dictionary<int, string>> pluralTextTable = new Dictionary<string, Dictionary<int, string>>();

    /// <summary>
    /// Datenbank für vom Zieltext abweichende Texte
    /// </summary>
    private readonly Dictionary<string, string> textTable = new Dictionary<string, string>();
    
    /// <summary>
    /// Liest eine PO-Datei im GNU-Format ein und zerlegt sie in Schlüssel-Wert-Paare. Der Konstruktor ist
    /// privat; der Zugriff erfolgt über die statische Methode <c>parse</c>.
    /// </summary>
    /// <param name="reader">Lesezeiger zur Übersetzungsdatei im PO-Format.</param>
    private I18NFileParser(StreamReader reader)
    {
        // Reads the first line immediately, so buffer is null for an empty file and parse does
        // nothing.
        if (reader == null)
            throw new ArgumentNullException("reader");

        this.reader = reader;
        readLine();
    }

    /// <summary>
    /// Ist <c>true</c>, falls der Einlesepuffer leer ist, also die Datei vollständig
    /// eingelesen wurde. <c>false</c>, wenn es noch zu bearbeitende Zeilen gibt.
    /// </summary>
    private bool IsBufferEmpty
    {
        get { return buffer == null; }
    }

    /// <summary>
    /// Durchläuft die geladene Ressourcendatei und sucht spezielle Komponenten für
    /// die MSGID-Texte. Zusätzlich wird der Kontext aus einer "msgctxt"-Zeile
    /// extrahiert.
    /// </summary>
    private void parse()
    {
        // Recognized keywords consume their own lines through getString. Other lines flush the
        // current entry and are skipped.
        while (!IsBufferEmpty)
        {
            string stateKeyword = getKeyword();
            if (stateKeyword != null)
            {
                switch (stateKeyword)
                {
                    case "msgctxt":
                        stateContext = getString();
                        break;
                    case "msgid":
                        stateKey = getString();
                        break;
                    case "msgid_plural":
                        statePluralKey = getString();
                        statePluralValue = new Dictionary<int, string>();
                        break;
                    case "msgstr":
                        // getKeyword stops at '[', so msgstr[n] leaves "[n] ..." in the buffer.
                        if (buffer.StartsWith("["))
                        {
                            // msgstr[n]
                            statePluralIndex = getIndex();
                            if (statePluralIndex != -1)
                            {
                                var value = getString();
                                // Empty plural forms are left out, so lookups fall back to the
                                // source text.
                                if (!String.IsNullOrEmpty(value))
                                    statePluralValue[statePluralIndex] = value;
                            }
                        }
                        else
                        {
                            stateValue = getString();
                        }
                        break;
                    default:
                        storeState();
                        readLine();
                        break;
                }
            }
            else
            {
                storeState();
                readLine();
            }
        }
        // Flushes the last entry, which has no trailing blank line.
        storeState();
    }

    /// <summary>
    /// Parst eine PO-Datei aus einem Stream und liefert daraus die enthaltenen
    /// Texte
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="textTable">Standardübersetzungen</param>
    /// <param name="pluralTextTable">Abweichende Texte im Plural</param>
    public static void parse(StreamReader reader, out Dictionary<string, string> textTable,
        out Dictionary<string, Dictionary<int, string>> pluralTextTable)
    {
        if (reader == null)
            throw new ArgumentNullException("reader");

        var parser = new I18NFileParser(reader);
        parser.parse();

        textTable = parser.textTable;
        pluralTextTable = parser.pluralTextTable;
    }

    /// <summary>
    /// Schreibt den Parsingzustand in die dafür vorgesehenen Dictionaries.
    /// </summary>
    private void storeState()
    {
        // An entry counts as plural only with at least one non-empty form and both ids. Otherwise
        // it falls back to the singular table.
        if (statePluralValue != null && statePluralValue.Count > 0 && !String.IsNullOrEmpty(stateKey) && !String.IsNullOrEmpty(statePluralKey))
        {
            string key = stateKey + ";" + statePluralKey;
            if (!String.IsNullOrEmpty(stateContext))
                key = stateContext + CONTEXT_GLUE + key;

            if (pluralTextTable.ContainsKey(key))
            {
                Debug.LogError("Skipping duplicate translation plural key: " + key);
            }
            else
            {
                pluralTextTable.Add(key, statePluralValue);
            }
        }
        else
        { 
            string key = stateKey;
            if (!String.IsNullOrEmpty(stateContext))
                key = stateContext + CONTEXT_GLUE + key;
        
            // Entries with an empty id or empty msgstr are not stored. This excludes the PO header
            // and untranslated entries.
            if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(stateValue))
            {
                if (textTable.ContainsKey(key))
                {
                    Debug.LogError("Skipping duplicate translation key: " + key);
                }
                else
                {
                    textTable.Add(key, stateValue);
                }
            }
        }
        // All state is reset, so a context never carries over into the next entry.
        stateContext = null;
        stateKey = null;
        statePluralKey = null;
        statePluralValue = null;
        stateValue = null;
    }

    /// <summary>
    /// Liefert das Schlüsselwort zu Beginn einer Zeile im Dateieinlesestrom
    /// </summary>
    private string getKeyword()
    {
        // A keyword must be at the start of the line. A leading space, a leading '[', or no
        // separator at all gives null.
        int split = buffer.IndexOfAny(new []{' ', '['});
        if (split <= 0)
            return null;

        string keyword = buffer.Substring(0, split);
        move(split);
        trimSpaces();
        return keyword;
    }

    /// <summary>
    /// Returns -1 for a missing ']' or a non-numeric index.
    /// </summary>
    private int getIndex()
    {
        if (!buffer.StartsWith("["))
        {
            move(1);
            return -1;
        }
        move(1);
        int split = buffer.IndexOf(']');
        if (split < 0)
            return -1;

        int index;
        if (!int.TryParse(buffer.Substring(0, split), out index))
            index = -1;
        move(split + 1);
        trimSpaces();
        return index;
    }

    /// <summary>
    /// Schneidet soviele Zeichen aus dem Puffer weg, wie angegeben wurden. Falls der Puffertext
    /// zur Verkürzung zu kurz ist, wird der Puffer entleert.
    /// </summary>
    /// <param name="count">Anzahl der Zeichen</param>
    private void move(int count)
    {
        buffer = (count >= buffer.Length)
                     ? string.Empty
                     : buffer.Substring(count);
    }

    /// <summary>
    /// Trimmt nur die Leerzeichen im Einleesepuffer am Anfang
    /// </summary>
    private void trimSpaces()
    {
        buffer = buffer.TrimStart(' ');
    }
    
    /// <summary>
    /// Holt einen speziellen String aus der PO-Datei
    /// </summary>
    private string getString()
    {
        // Non-quoted text yields null.
        string original = unQuoteString(buffer);
        string parsed = original;

        // Falls die Sequenz endet, füge Werte an bis dies nicht mehr passiert
        if (readLine() && original == string.Empty)
        {
            while (buffer.StartsWith("\""))
            {
                parsed += unQuoteString(buffer);
                if (!readLine())
                    break;
            }
        }
        return parsed;
    }

    /// <summary>
    /// Liest eine Zeile von der Dateistromeingabe des Einlesers
    /// </summary>
    private bool readLine()
    {
        buffer = reader.ReadLine();
        return buffer != null;
    }

    /// <summary>
    /// Löst die Werte in einem von Anführungszeichen eingesschlossenen Text auf. Liefert <c>null</c>,
    /// falls keine Anführungszeichen am Ort gefunden wurden.
    /// </summary>
    /// <param name="input">Eingabestring</param>
    private static string unQuoteString(string input)
    {
        if (!input.StartsWith("\"") || !input.EndsWith("\""))
            return null;

        // Strips the outer quotes and resolves escapes such as \n and \".
        return Regex.Unescape(input.Substring(1, input.Length - 2));
    }
}
