/*
 * Looks up localized strings by key in XAML language dictionaries chosen by the current thread
 * culture's two-letter code, which is cached in a static field. GetValue loads the dictionary on
 * every call and falls back to the en dictionary when anything throws. A key that is not found
 * yields an empty string.
 */
using ELLEDEX.Infrastructure;
using System;
using System.Collections;
using System.Globalization;
using System.Windows;


namespace ELLEDEX.Business.Repository
{
    class LanguageHelper
    {
        #region Language Helper

        private static string getLanguage;

        public static string Getlanguage
        {
            get
            {
                // A null or blank cache is recomputed, so a failed read is retried on the next
                // access.
                if (string.IsNullOrWhiteSpace(getLanguage))
                {
                    try
                    {
                        getLanguage = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower();
                    }
                    catch
                    {
                        getLanguage = null;
                    }
                }
                return getLanguage;
            }
            private set
            {
                getLanguage = value;
            }
        }

        public static string GetValue(string key)
        {
            string value = string.Empty;
            string lan = Getlanguage;
            IDictionary langRd = null;
            try
            {
                if (string.IsNullOrWhiteSpace(lan))
                {
                    // Sets the UI culture to en-us, but the code read next comes from
                    // CurrentCulture, which this does not change.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
                    string syslanguage = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();//获取当前系统语言
                    langRd = LanguageResource.LoadComponent("/MindMaker;component/Resource/Language/" + syslanguage + ".xaml");
                    Getlanguage = syslanguage;
                }
                else
                {
                    langRd = LanguageResource.LoadComponent("/MindMaker;component/Resource/Language/" + lan + ".xaml");
                }
                foreach (object item in langRd.Keys)
                {
                    if (item.ToString() == key)
                    {
                        value = langRd[key].ToString();
                        break;
                    }
                }
            }
            catch
            {
                // Any failure above, such as a missing dictionary for the language, switches to
                // en; an exception here reaches the caller.
                langRd = LanguageResource.LoadComponent("/MindMaker;component/Resource/Language/" + "en" + ".xaml");
                foreach (object item in langRd.Keys)
                {
                    if (item.ToString() == key)
                    {
                        value = langRd[key].ToString();
                        break;
                    }
                }
            }

            return value;
        }

        public static string GetLanguage(string lang)
        {
            try
            {
                // Keeps the part before the first dash: "zh-CN" gives "zh", and "en" stays "en". A
                // null argument throws and yields "en".
                return lang.Split('-')[0];
            }
            catch
            {
                return "en";
            }
        }
        #endregion
    }
}
