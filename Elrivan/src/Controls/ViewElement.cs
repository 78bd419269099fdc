/*
 * Wraps a single custom web view in a pull-to-refresh container and exposes its page type, its
 * reload logic and a visibility flag that the owning layout applies after the first load. Pulling
 * to refresh reloads the web view's current address and ends the spinner after a delay of about
 * one second. RefreshWebContent reloads the same way on demand and can be called from any thread.
 */
using System;
using Xamarin.Forms;
using static Elrivan.Extension.Enums;

namespace Elrivan.Controls
{
    public class ViewElement : RefreshView
    {
         /// <summary>
         /// The visibility that ViewsLayout copies to IsVisible once the first page finishes
         /// loading; IsVisible itself starts out false in the constructor.
         /// </summary>
         public bool ElementVisible { get; set; } = true;

        public CustomeWebView WebView
            => this.Content as CustomeWebView;

        /// <summary>
        /// The value lives on the web view, not here, so reading or setting it throws if Content
        /// has been replaced by something other than a CustomeWebView.
        /// </summary>
        public PageType PageType
        {
            get => this.WebView.ViewType;
            set
            {
                this.WebView.ViewType = value;
            }
        }

        public ViewElement(bool isEnabled = true)
        {
            this.IsEnabled = isEnabled;
            this.RefreshColor = Device.RuntimePlatform == Device.iOS ?  Color.FromHex("#66000000") : Color.FromHex("#DA001B");
            this.Refreshing += ViewElement_Refreshing;
            this.IsVisible = false;

            this.Content = new CustomeWebView();
            this.WebView.BindingContext = this;
            // The web view's height is bound to this container's Height, so it follows whatever
            // size the container is given.
            this.WebView.SetBinding(CustomeWebView.HeightRequestProperty, "Height");
        }

        private void ViewElement_Refreshing(object sender, EventArgs e)
        {   
            System.Console.WriteLine($"**IsRefreshing [{this.PageType}]");

            if (this.WebView != null)
            {
                // Reassigning the source to the current URL reloads whatever page the user has
                // navigated to, not the first one loaded; before any navigation, the source stays.
                this.WebView.Source = this.WebView.CurrentUrl ?? this.WebView.Source;
                this.WebView.Refresh();
            }
            System.Console.WriteLine("**IsRefreshingDone -> [" + this.WebView.Source + "]");
 
            // The spinner is cleared about a second later from a pool thread, marshalled back to
            // the main thread, whether or not the page has finished loading.
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Thread.Sleep(1000);
                Device.BeginInvokeOnMainThread(() => this.IsRefreshing = false);
            });
        }

        public async void RefreshWebContent()
        {
            // This runs on the main thread, so callers on any thread can trigger it. It reloads
            // only when both the source and the current address are non-empty. Failures go to the
            // crash report instead of escaping this async void method.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    if (this.WebView == null) return;
                    if (!String.IsNullOrEmpty(this.WebView.Source) && !String.IsNullOrEmpty(WebView.CurrentUrl))
                    {
                        // An unchanged source would not reload the page, so it is reloaded through
                        // Refresh instead.
                        if (WebView.Source != WebView.CurrentUrl)
                            WebView.Source = this.WebView.CurrentUrl;
                        else
                            WebView.Refresh();
                    }
                }
                catch (System.Exception exc)
                {
                    Extension.CrashRiport.SendRiportAsync(exc, $" [RefreshWebContent] url: {this.WebView.CurrentUrl} | ");
                }
            });
        }
    }
}
