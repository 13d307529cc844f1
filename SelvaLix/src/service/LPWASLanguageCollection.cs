// Written for this build: the error texts that pages ask for by key. The texts live in the
// language file read by SelvaLix.Impl.LanguageCollection; each key names a text id there, and the
// parameters fill the text's placeholders (1), (2), (3).
using System.Collections.Generic;
using SelvaLix.Impl;

namespace SelvaLix.service
{
    public static class LPWASLanguageCollection
    {
        private static readonly Dictionary<string, int> textIds = new Dictionary<string, int>
        {
            { "unexpected.error", 7101 },
            { "specify.field", 7102 },
            { "wrong.type", 7103 },
            { "wrong.type.extended", 7104 },
            { "wrong.type.and.length", 7105 },
            { "too.long", 7106 },
            { "invalid.range", 7107 },
            { "must.be.greater.then", 7108 },
            { "save.failed", 7109 },
            { "delete.failed", 7110 },
            { "select.first", 7111 },
            { "already.exists", 7112 },
            { "no.valid.email.address", 7113 }
        };

        /// <summary>
        /// The text for the key in the given language (english when that language lacks it), with
        /// the parameters put in. An unknown key, or a key without text, gives the key itself.
        /// </summary>
        public static string getErrorText(string language, string key, params string[] parameters)
        {
            int id;
            if (key == null || !textIds.TryGetValue(key, out id))
            {
                return key ?? "";
            }
            string text = LanguageCollection.getTextForID(language ?? "english", id);
            if (string.IsNullOrEmpty(text))
            {
                return key;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                text = text.Replace("(" + (i + 1) + ")", parameters[i] ?? "");
            }
            return text;
        }
    }
}
