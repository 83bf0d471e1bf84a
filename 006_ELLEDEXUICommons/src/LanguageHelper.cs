/*
 * Works out the UI language as a lowercase two-letter ISO code from the current culture and caches
 * it in a static field. GetValue uses that code to look up a localized string by key in a
 * per-language XAML resource dictionary loaded through LanguageResource. Any exception while
 * loading or searching falls back to the English dictionary. GetLanguage cuts a region suffix off
 * a tag.
 */
using ELLEDEX.Infrastructure;
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace ELLEDEX.UI.Commons
{
    public class LanguageHelper
    {
        /// <summary>
        /// Null or whitespace means the code is not yet known, so the getter retries the culture
        /// lookup on every read until it gets a value.
        /// </summary>
        static string getLanguage;
        public static string Getlanguage
        {
            get
            {
                if (string.IsNullOrWhiteSpace(getLanguage))
                {
                    try
                    {
                        getLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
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

        /// <summary>
        /// Unlike the getter, this always reads the culture again and overwrites the cache. A
        /// culture change after the first read is picked up only through this call.
        /// </summary>
        public static string GetCurrentLanguageType()
        {
            try
            {
                getLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            }
            catch
            {
                getLanguage = null;
            }

            return getLanguage;
        }

        public static string GetValue(string key)
        {
            string value = string.Empty;
            string language = Getlanguage;
            IDictionary dic = null;
            try
            {
                // In this branch the language is cached and a dictionary is loaded, but no key is
                // searched. The method returns an empty string unless an exception sends it to the
                // English fallback.
                if (string.IsNullOrWhiteSpace(language))
                {
                    //OS LanguageSetting
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
                    string sysLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
                    dic = LanguageResource.LoadComponent("/MindMaker;component/Resource/Language/" + sysLanguage + ".xaml");
                    Getlanguage = sysLanguage;
                }
                else
                {
                    dic = LanguageResource.LoadComponent("/MindMaker;component/Resource/Language/" + language + ".xaml");
                    // Keys are compared by their string form, so language "de" searches de.xaml. A
                    // missing key leaves value empty.
                    foreach (var item in dic.Keys)
                    {
                        if (item.ToString() == key)
                        {
                            value = dic[key].ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
                //Default English
                dic = LanguageResource.LoadComponent("/MindMaker;component/Resource/Language/en.xaml");
                // Searches en.xaml the same way. An exception here is not caught and reaches the
                // caller.
                foreach (var item in dic.Keys)
                {
                    if (item.ToString() == key)
                    {
                        value = dic[key].ToString();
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
                // "en-US" gives "en", and an empty string gives an empty string. Only a null lang
                // throws, which returns "en".
                var langlist = lang.Split('-');
                return langlist[0];
            }
            catch
            {
                return "en";
            }
        }
    }
}
