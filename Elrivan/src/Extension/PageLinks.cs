/*
 * Maps a page type to its absolute web address. Prefix picks the Android or iOS site from the
 * running platform unless the ELRIVAN_PREFIX environment variable overrides it, and GetPageLink
 * appends a fixed path for each known page.
 */
using System;
using Xamarin.Forms;

namespace Elrivan.Extension
{
    static class PageLinks
    {
        public static string Prefix {
            get {
                string retVal = "https://androidapp.partnerfinder.example";
                if (Device.RuntimePlatform == Device.iOS)
                    retVal = "https://iosapp.partnerfinder.example";
                // ELRIVAN_PREFIX, where it is set, points the app at another site, such as the site
                // stand-in on this machine.
                return Environment.GetEnvironmentVariable("ELRIVAN_PREFIX") ?? retVal;
            }
        }

        /// <summary>
        /// Paths are appended as written, so Message keeps its trailing slash and Settings its #m
        /// fragment. Any other type returns an empty string, which CustomeWebView then assigns as
        /// its Source.
        /// </summary>
        public static string GetPageLink(Enums.PageType pageType)
        {
            string retVal = String.Empty;
            switch (pageType)
            {
                case Enums.PageType.Home:
                    retVal = Prefix + "/tarskereso/kezdolap";
                    break;

                case Enums.PageType.Search:
                    retVal = Prefix + "/tarskereso/kereses";
                    break;

                case Enums.PageType.Alerts:
                    retVal = Prefix + "/tarskereso/kapcsolatok";
                    break;

                case Enums.PageType.Message:
                    retVal = Prefix + "/tarskereso/postafiok/";
                    break;

                case Enums.PageType.Settings:
                    retVal = Prefix + "/tarskereso/profilom/attekinto#m";
                    break;

                case Enums.PageType.Help:
                    retVal = Prefix + "/tarskereso/segitseg";
                    break;

                default:
                    retVal = String.Empty;
                    break;
            }

            return retVal;
        }
    }
}
