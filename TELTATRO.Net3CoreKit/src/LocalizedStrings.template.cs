/*
 * Static wrappers over the inherited StringManager lookups that supply typeof(LocalizedStrings) as
 * the type argument, so callers pass only an id, a string and, optionally, a language list.
 */
using System;
using TELTATRO.CoreKit;

namespace TELTATRO.Net3CoreKit {
    internal abstract class LocalizedStrings : StringManager {
        #region General

        public static String Get(Int32 id, String s) {
            return Get(typeof(LocalizedStrings), id, s);
        }

        public static String Get(StringList langs, Int32 id, String s) {
            return Get(langs, typeof(LocalizedStrings), id, s);
        }

        public static String GetSL(Int32 id, String s) {
            return GetSL(typeof(LocalizedStrings), id, s);
        }
        #endregion General
    }
}
