/*
 * Hosts one ViewElement as the first child and routes page requests and push-notification links to
 * it. SetPageCallbackMgr builds that element, so it must run before CurrentViewElement,
 * SetPageContent or RefreshContent are used. SetPushMgr must run before any page content is set. A
 * static callback gives other code the most recently built layout through IPageSelection. After a
 * page loads, the url of a pending push message is rewritten to start with PageLinks.Prefix and is
 * loaded in the same element.
 */
using Elrivan.Extension;
using Elrivan.WebAPI;
using System;
using Xamarin.Forms;
using static Elrivan.Extension.Enums;

namespace Elrivan.Controls
{
    public interface IPageSelection 
    {
        void SetPageContent(PageType pageType, string url);
    }

    public class ViewsLayout : StackLayout, IPageSelection
    {
        private PageCallbackMgr mPageCallbackMgr;
        private PushMessageMgr mPushMessageMgr;

        /// <summary>
        /// This assumes the first child is the ViewElement; before SetPageCallbackMgr there are no
        /// children, and the index throws.
        /// </summary>
        public ViewElement CurrentViewElement
            => this.Children[0] as ViewElement;

        /// <summary>
        /// Raised once, when the first element's initial page finishes loading.
        /// </summary>
        public EventHandler ActivePageLoaded;
        public static IPageSelection PageSelectionCallback { get; private set; }

        public ViewsLayout()
        {
            this.Spacing = 0;
            this.BackgroundColor = Color.Transparent;
            this.HorizontalOptions = LayoutOptions.Fill;
            this.VerticalOptions = LayoutOptions.Fill;

            // Each new instance overwrites the static reference, so it always points at the layout
            // constructed last.
            ViewsLayout.PageSelectionCallback = this;
        }

        public void SetPageCallbackMgr(PageCallbackMgr mgr)
        {
            this.mPageCallbackMgr = mgr;
            this.mPageCallbackMgr.OnEnableRefreshView += this.MPageCallbackMgr_OnEnableRefreshView;
            PrepairUIElement();
        }

        public void SetPushMgr(PushMessageMgr pushMessageMgr)
        {
            this.mPushMessageMgr = pushMessageMgr;
        }

        private void MPageCallbackMgr_OnEnableRefreshView(object sender, bool e)
        {
            // Toggles pull-to-refresh on every child except a Message page. Every child must be a
            // ViewElement, or the cast in the foreach throws.
            foreach (ViewElement element in this.Children)
            {
                if (element.PageType != PageType.Message)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        element.IsEnabled = e;
                    });
            }
        }

        private void PrepairUIElement()
        {
            var sElement = new ViewElement() { IsVisible = true };
            sElement.BindingContext = this;
            // The element's height is bound to the layout's Height. The two local callbacks
            // forward calls from the web page to the callback manager.
            sElement.SetBinding(ViewElement.HeightRequestProperty, "Height");
            sElement.WebView.AddLocalCallback("RemoteLogin", (text) => mPageCallbackMgr.RemoteLogin(text));
            sElement.WebView.AddLocalCallback("GetSystemInfo", (text) => mPageCallbackMgr.GetSystemInfo(text));
            this.Children.Add(sElement);
            // PageType is set after the element is added; from this point CurrentViewElement is
            // this element.
            sElement.PageType = PageType.Home;
            this.CurrentViewElement.ElementVisible = true;

            this.CurrentViewElement.WebView.OnContentLoaded += WebView_OnContentLoaded;

            this.mPageCallbackMgr.InitCallbacks(sElement);
        }

        private void WebView_OnContentLoaded(object sender, EventArgs e)
        {
            // One-shot handler: it unsubscribes itself, then applies ElementVisible and raises
            // ActivePageLoaded.
            this.CurrentViewElement.WebView.OnContentLoaded -= WebView_OnContentLoaded;
            this.CurrentViewElement.IsVisible = this.CurrentViewElement.ElementVisible;
            this.ActivePageLoaded?.Invoke(this, new EventArgs());
        }

        public void SetPageContent(PageType pageType, string url)
        {
            // An empty url skips loading and goes straight to any pending push link. A page type
            // that differs from the element's own leaves the element untouched.
            if (!String.IsNullOrEmpty(url))
            {
                ViewElement element = this.Children[0] as ViewElement;
                if (element.PageType == pageType)
                {
                    if (element.WebView.Source != url)
                    {
                        element.WebView.Source = url;
                    }
                    else
                    {
                        element.WebView.Refresh();
                    }

                    // When a push message is pending, WebContentLoaded runs once after this load
                    // to open the push link.
                    if (this.mPushMessageMgr.HaveMassege)
                        element.WebView.OnContentLoaded += this.WebContentLoaded;
                }
            }
            else
                this.WebContentLoaded(null, null);
        }

        private void WebContentLoaded(object sender, EventArgs e)
        {
            this.CurrentViewElement.WebView.OnContentLoaded -= this.WebContentLoaded;

            string link = "";

            if (this.mPushMessageMgr.LastExternalPush != null)
            {
                if (this.mPushMessageMgr.LastExternalPush.Data.ContainsKey("url"))
                {
                    string urlString = this.mPushMessageMgr.LastExternalPush.Data["url"].ToString();
                    if (!string.IsNullOrEmpty(urlString))
                        link = urlString;
                }
            }

            if (!String.IsNullOrEmpty(link))
            {
                // Replace swaps every occurrence of the fixed site address, so a push url made of
                // that address plus /a/b loads PageLinks.Prefix plus /a/b. Passing the current
                // view type makes the type check in SetPageContent pass.
                string newLink = link.Replace("https://www.datingsite.example", PageLinks.Prefix);
                this.SetPageContent(CurrentViewElement.WebView.ViewType, newLink);
            }

            // Cleared whether or not a link was opened, so the next load finds no push url and the
            // chain stops.
            this.mPushMessageMgr.LastExternalPush = null;
        }

        public void GoBack()
        {
            this.CurrentViewElement.WebView.GoBack();
        }

        public void RefreshContent()
        {
            CurrentViewElement.RefreshWebContent();
        }
    }
}
