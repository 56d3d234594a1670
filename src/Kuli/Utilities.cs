/*
 * Switches the window's UI strings between a German and an English resource file.
 * SetLanguageDictionary loads the file for the thread's culture into one shared ResourceDictionary
 * and merges it into the window. SetLanguage later changes only that dictionary's Source.
 */
using System;
using System.Windows;
using System.Threading;

namespace KuLi
{
    public static class Utilities
    {
        /// <summary>
        /// Always "de-DE" or "en-US" after the first load; it is null before that.
        /// </summary>
        public static String CurrentCulture;
        /// <summary>
        /// One instance is shared by every call, so a window merges the same object that
        /// SetLanguage later reloads.
        /// </summary>
        static ResourceDictionary dict = new ResourceDictionary();

        // Diese Methode ermöglicht das dynamische Laden der Sprachdatei
        public static void SetLanguageDictionary(Window window)
        {
            // Dictionary in Thread-Aktuelle Sprache laden
            SetDictionarySource(Thread.CurrentThread.CurrentCulture.ToString());
            // das Fenster wird ab jetzt in der eingestellten Sprache angezeigt
            window.Resources.MergedDictionaries.Add(dict);
        }

        //Die Methode setzt das dict an Hand der culture
        public static void SetLanguage(string culture)
        {
            // Asking again for the culture that is already loaded does not reload the file.
            if (culture != CurrentCulture)
            {
                SetDictionarySource(culture);
            }
        }
        private static void SetDictionarySource(string culture)
        {
            switch (culture)
            {
                case "de-DE":
                    {
                        CurrentCulture = "de-DE";
                        dict.Source = new Uri("..\\Language\\StringResources.xaml", UriKind.Relative);
                        break;
                    }
                case "en-US": 
                    {
                        CurrentCulture = "en-US";
                        dict.Source = new Uri("..\\Language\\StringResources.en-US.xaml", UriKind.Relative);
                        break;
                    }
                default:
                    { 
                        // Any other culture, such as "fr-FR", loads the German file and records
                        // "de-DE".
                        CurrentCulture = "de-DE";
                        dict.Source = new Uri("..\\Language\\StringResources.xaml", UriKind.Relative);
                        break;
                    }
            }
        }
    }
}
