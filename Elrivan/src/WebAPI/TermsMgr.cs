/*
 * Fetches the two terms documents and caches where to show each one from. GetTerms asks APIMgr for
 * the two URLs, downloads both, saves them in app data as aszf.pdf and adatvedelem.pdf, and
 * returns a local path or, for an .html URL, the URL itself. GetTermUrlAsync runs this on first
 * use unless PrepairTerms has already filled the cache, then returns entry 0 for ASZF and entry 1
 * for ADATVEDELEM.
 */
using Elrivan.Extension;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Elrivan.WebAPI
{
    public class TermsMgr
    {
        /// <summary>
        /// Null until a load completes. After that any result, even one with empty entries, stays
        /// cached and is not fetched again.
        /// </summary>
        static string[] mTermsPaths = null;
        public static string[] TermsPaths { get => mTermsPaths; }

        /// <summary>
        /// Starts the load without waiting for it; GetTermUrlAsync also loads if the cache is still
        /// null.
        /// </summary>
        public async static void PrepairTerms()
        {
            mTermsPaths = await GetTerms();
        }

        async static Task<string[]> GetTerms()
        {
            string[] urls = await APIMgr.Instance.GetTermsUrl();
            // Index 1 is read, so APIMgr has to return at least two entries. If either is empty,
            // the array comes back unchanged and nothing is downloaded.
            if (string.IsNullOrEmpty(urls[0]) || string.IsNullOrEmpty(urls[1]))
                return urls;
            else
            {
                // A failed download or save gives no paths, as a failed GetTermsUrl does.
                try
                {
                    return await DownloadPdfFileAsync(urls);
                }
                catch (Exception exc)
                {
                    CrashRiport.SendRiportAsync(exc, " [GetTerms] ");
                    return new string[2];
                }
            }
        }

        public async static Task<string> GetTermUrlAsync(Enums.PDFFile file)
        {
            if (mTermsPaths == null)
                mTermsPaths = await GetTerms();

            string retVal = "";
            // Returns an empty result when either entry is empty, so one missing document hides
            // both.
            if (string.IsNullOrEmpty(mTermsPaths[0]) || string.IsNullOrEmpty(mTermsPaths[1]))
                return retVal;

            try
            {
                // Any other PDFFile value, such as UNDEF, returns an empty string.
                switch (file)
                {
                    case Enums.PDFFile.ASZF:
                        retVal = mTermsPaths[0];
                        break;
                    case Enums.PDFFile.ADATVEDELEM:
                        retVal = mTermsPaths[1];
                        break;
                }
            }
            catch (Exception exc)
            {
                CrashRiport.SendRiportAsync(exc, $" [GetTermUrlAsync] retVal: {retVal} ");
            }
            return retVal;
        }

        static async Task<string[]> DownloadPdfFileAsync(string[] urls)
        {
            // Sized from urls, but only entries 0 and 1 are filled.
            string[] retVal = new string[urls.Length];
            // Az ASZF és Adatvedelem PDF elérési útjának létrehozása az AppDataDirectory-ban
            var aszfPath = Path.Combine(FileSystem.AppDataDirectory, "aszf.pdf");
            var adatvedelemPath = Path.Combine(FileSystem.AppDataDirectory, "adatvedelem.pdf");

            // Both files are fetched before either is written, so a failed second download saves
            // nothing.
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                // Az ASZF és Adatvedelem PDF fájlok letöltése URL-ekből
                var aszfBytes = await httpClient.GetByteArrayAsync(urls[0]);
                var adatvedelemBytes = await httpClient.GetByteArrayAsync(urls[1]);

                // Mentés a belső tárhelyen a fő szálon
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // Write errors are reported and thrown on, so no local path is returned for a
                    // file that was not saved.
                    try
                    {
                        // ASZF mentése
                        using (var fileStream = new FileStream(aszfPath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            fileStream.Write(aszfBytes, 0, aszfBytes.Length);
                        }
                        Console.WriteLine("AszfBytes saved");
                        // Adatvedelem mentése
                        using (var fileStream = new FileStream(adatvedelemPath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            fileStream.Write(adatvedelemBytes, 0, adatvedelemBytes.Length);
                        }
                        Console.WriteLine("AdatvedelemBytes saved");
                    }
                    catch (Exception ex)
                    {
                        CrashRiport.SendRiportAsync(ex, " [DownloadPdfFileAsync] ");
                        Console.WriteLine("Error File.write ()-> " + ex.Message);
                        throw;
                    }
                });
            }
            // Contains is an ordinal, case-sensitive match anywhere in the URL: ".../aszf.html" is
            // returned as it is, while ".../aszf.pdf" gives the saved local path. The bytes are
            // downloaded and saved in both cases.
            if (urls[0].Contains(".html"))
                retVal[0] = urls[0];
            else
                retVal[0] = aszfPath;

            if (urls[1].Contains(".html"))
                retVal[1] = urls[1];
            else
                retVal[1] = adatvedelemPath;

            return retVal;
        }
    }
}
