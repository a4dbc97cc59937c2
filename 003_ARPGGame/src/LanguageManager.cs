/*
 * Holds the strings of one language, keyed by id; LoadLanguage must run before Get.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DortaZa;

namespace ARPGGame
{
    class LanguageManager
    {
        static Dictionary<string, string> strings;

        public static void LoadLanguage(SObject language)
        {
            // Each load replaces the previous language completely.
            strings = new Dictionary<string, string>();

            foreach (KeyValuePair<string, SValue> kv in language)
            {
                strings.Add(kv.Key, kv.Value.GetString());
            }
        }

        /// <summary>
        /// An id can carry parameters after a question mark, each written as key=value. With
        /// count?n=3, the stored string for count has %n% replaced by 3. An unknown id is returned
        /// whole, with no substitution. The replace array holds alternating keys and values, and
        /// literal backslash-n sequences become newlines.
        /// </summary>
        public static string Get(string id, params string[] replace)
        {
            if (string.IsNullOrEmpty(id)) return "";

            string[] split = id.Split('?');

            string ret;
            if (!strings.TryGetValue(split[0], out ret))
            {
                ret = id;
            }
            else
            {
                for (int i = 1; i < split.Length; i++)
                {
                    string[] keyval = split[i].Split('=');
                    ret = ret.Replace("%" + keyval[0] + "%", keyval[1]);
                }
            }

            for (int i = 0; i < replace.Length; i += 2)
                ret = ret.Replace("%" + replace[i] + "%", replace[i + 1]);

            ret = ret.Replace("\\n", "\n");

            return ret;
        }
    }
}
