/*
 * Each method here fits a slot on UIListPanel: FilterWords methods are passed to
 * setFilterWordsExtractor and Sort methods to setSortMethod. Every method casts its argument with
 * "as", so an object of another type does not throw; it yields a null word, yields nothing, or
 * sorts with a null name.
 */
using System.Collections.Generic;

namespace Parkitect.UI
{
    /// <summary>
    /// Filter words and sort orders shared by the lists: filter words are the names a search is
    /// matched against, and the sorts are alphabetical unless noted.
    /// </summary>
    public static class UIListPanelDelegates
    {
        public static IEnumerable<string> FilterWordsSerializedMonoBehaviour(object obj)
        {
            // An object of another type yields one null word, which UIListPanel.matchesWords
            // skips, so that object never matches a non-empty search.
            yield return (obj as SerializedMonoBehaviour)?.getName();
        }

        public static IEnumerable<string> FilterWordsCustomizableNameObject(object obj)
        {
            yield return (obj as ICustomizableName)?.getCustomizedName();
        }

        public static IEnumerable<string> FilterWordsBlueprintFile(object obj)
        {
            var blueprintFile = obj as BlueprintFile;
            // A non-blueprint yields no words at all rather than a null one; in matchesWords both
            // end the same way, with no match.
            if (blueprintFile == null)
                yield break;
            yield return blueprintFile.getName();
            // Category tags also count as words, so a search for a tag finds every blueprint
            // carrying it.
            foreach (string categoryTag in blueprintFile.getCategoryTags())
                yield return categoryTag;
        }

        public static IEnumerable<string> FilterWordsSavegameFile(object obj)
        {
            yield return (obj as AbstractGameContent)?.getName();
        }

        public static IEnumerable<string> FilterWordsMod(object obj)
        {
            yield return (obj as AbstractGameContent)?.getName();
        }

        public static int SortPeople(object x, object y)
        {
            // string.Compare puts a null name, as from a non-person, before any real name.
            return string.Compare((x as Person)?.getName(), (y as Person)?.getName(), System.StringComparison.CurrentCultureIgnoreCase);
        }

        public static int SortAbstractGameContent(object x, object y)
        {
            return string.Compare((x as AbstractGameContent)?.getName(), (y as AbstractGameContent)?.getName(), System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Cheapest first, then by name.
        /// </summary>
        public static int SortBuildableObjects(object x, object y)
        {
            var a = x as BuildableObject;
            var b = y as BuildableObject;
            if (a == null || b == null)
                return (a == null).CompareTo(b == null);
            // Equal prices fall through to the name, so a price of 5 sorts before 7, and two items
            // at 5 sort alphabetically.
            int byPrice = a.price.CompareTo(b.price);
            return byPrice != 0 ? byPrice : string.Compare(a.getName(), b.getName(), System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
