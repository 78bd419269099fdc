/*
 * Groups the enumerations for page kinds, PDF document kinds and registration methods; PageType
 * selects which page a view element shows.
 */
namespace Elrivan.Extension
{
    public static class Enums
    {
        public enum PageType
        {
            Home,
            Search, 
            Alerts,
            Message,
            Settings,
            Help
        }

        public enum PDFFile
        {
            ASZF,
            ADATVEDELEM,
            UNDEF
        }

        public enum RegisterType
        {
            email,
            facebook,
            google,
            apple
        }
    }
}
