/*
 * Shows and hides one shared loading dialog from any thread. Both methods switch to the main
 * thread and check IsLoading so that only one dialog is up at a time: Show does nothing while a
 * dialog is visible, and Hide does nothing when none is. Both are async void, so callers cannot
 * await the change.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Forms;

namespace Elrivan.Extension
{
    public static class LoadingAnimation
    {
        public static bool IsLoading { get; private set; } = false;
        static bool mIsHideDone = true;

        public static async void Show(string message)
        {
            System.Console.WriteLine(message);

            await Device.InvokeOnMainThreadAsync(() =>
            {
                // A Show while loading keeps the first message; the new one is only written to the
                // console.
                if (!IsLoading)
                {
                    IsLoading = true;
                    try
                    {
                        IsLoading = true;
                        UserDialogs.Instance.ShowLoading(message, MaskType.None);
                    }
                    catch(Exception exc)
                    {
                        CrashRiport.SendRiportAsync(exc, $" [LoadingAnimation] Show ");
                        try
                        {
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                            // Resets the flag so that the next Show can try again after a failed
                            // one.
                            IsLoading = false;
                        }
                        catch
                        {
                            IsLoading = false;
                        }
                    }
                }
            });
        }

        public static async void Hide()
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {                
                if (IsLoading)
                {
                    if (mIsHideDone)
                    {
                        mIsHideDone = false;

                        try
                        {
                            if (IsLoading)
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        }
                        catch (Exception exc)
                        {
                            CrashRiport.SendRiportAsync(exc, $" [LoadingAnimation] Hide ");
                        }
                        finally
                        {
                            // Cleared in finally, so a HideLoading that throws still lets later
                            // Show calls display the dialog.
                            IsLoading = false;
                            mIsHideDone = true;
                        }
                    }
                }
            });
        }
    }
}
