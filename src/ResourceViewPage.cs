/*
 * Shows a web resource by loading the URL given to the constructor into the web view once it is
 * ready. Each time the page disappears, it swaps in the local empty page. It answers no messages
 * from the web page.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace AttendMobile
{
    public class ResourceViewPage : AttendContentPage
    {

        private string _url;
        public ResourceViewPage(string Url) : base(false)
        {
            _url = Url;

        }
        protected override void OnDisappearing()
        {
            // Runs before base.OnDisappearing, so the empty page is set before any web view
            // disposal that the base class performs.
            loadHtml("empty");

            base.OnDisappearing();
        }

        public override async Task WebViewReady()
        {
            // When offline, the page shows an alert and closes without loading the URL.
            if (!AppState.IsOnline)
            {
                await DisplayAlert("Not Online", "You must be online to view this resource", "OK");
                await Navigation.PopAsync();
                return;
            }
            loadUrl(_url);

        }
        public override async Task MobileHook(string method, object data)
        {

        }
    }
}
