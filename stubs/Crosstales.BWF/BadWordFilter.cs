// Stand-in for the Crosstales bad-word filter: BadWordManager replaces the words of the named word
// lists it is given (Sources) in a text; BWFManager reports whether the filter is ready. No word
// lists ship with the stand-in, so a text comes back unchanged until lists are given.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Crosstales.Common.Util
{
    public class Singleton<T> where T : class, new()
    {
        static T instance;

        public static T Instance => instance ??= new T();
    }
}

namespace Crosstales.BWF
{
    public class BWFManager
    {
        /// <summary>The word lists are given in memory, so the filter is ready at once.</summary>
        public bool isReady = true;
    }
}

namespace Crosstales.BWF.Manager
{
    public class BadWordManager
    {
        static BadWordManager instance;

        public static BadWordManager Instance => instance ??= new BadWordManager();

        /// <summary>Word lists by name (e.g. "english").</summary>
        public readonly Dictionary<string, List<string>> Sources = new Dictionary<string, List<string>>();

        /// <summary>
        /// Every whole word of the text found (ignoring case) in one of the named lists is replaced by
        /// as many '*' as it has letters, or, with markOnly, kept and wrapped in prefix and postfix.
        /// An empty or unknown list name is skipped.
        /// </summary>
        public string ReplaceAll(string text, bool markOnly = false, string prefix = "", string postfix = "", params string[] sourceNames)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var words = new HashSet<string>(sourceNames.Where(n => n != null && Sources.ContainsKey(n))
                .SelectMany(n => Sources[n]), System.StringComparer.OrdinalIgnoreCase);
            if (words.Count == 0)
                return text;
            return Regex.Replace(text, @"\w+", m => !words.Contains(m.Value) ? m.Value
                : markOnly ? prefix + m.Value + postfix : new string('*', m.Value.Length));
        }
    }
}
