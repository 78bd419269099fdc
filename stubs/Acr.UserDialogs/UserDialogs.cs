// Stand-in for the Acr.UserDialogs package: the loading overlay, printed as the phone shows it.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public void ShowLoading(string title, MaskType maskType) => Console.WriteLine($"[overlay] shown: {title}");

        public void HideLoading() => Console.WriteLine("[overlay] hidden");
    }
}
