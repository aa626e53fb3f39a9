// Small working replacement for the I2 Localization library, written from its callers: English terms from Resources/Terms.json.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static Dictionary<string, string> terms;

        public static string CurrentLanguageCode { get; } = "en";

        // The term itself when it has no translation.
        public static string GetTranslation(string Term)
        {
            if (terms == null) terms = JsonConvert.DeserializeObject<Dictionary<string, string>>(((TextAsset)Resources.Load("Terms")).text);
            return terms.TryGetValue(Term, out var text) ? text : Term;
        }

        public static Object FindAsset(string value) { return Resources.Load(value); }
    }
}
