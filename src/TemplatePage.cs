/*
 * Sample page that loads the aa_template page only when the UI version differs from the one it
 * last loaded; otherwise it tells the page it was already loaded. It closes its modal on
 * closemodal and reports its disappearance to the web page.
 */
using AttendMobile.Models;
using System.Text.Json;
using static AttendMobile.AppState;

namespace AttendMobile
{
    public class TemplatePage : AttendContentPage
    {
        public TemplatePage() : base(false) { pgName = "Profile"; }
        public override async Task MobileHook(string method, object data)
        {
            if (method == "closemodal")
            {
                await Navigation.PopModalAsync();
            }
        }
        public override Task WebViewReady()
        {
            // mobileUiLoaded starts at 0, so the first ready call loads the page unless
            // MobileUiVersion is 0. A later ready call with the same version only adds a message.
            if (AppState.MobileUiVersion != mobileUiLoaded)
            {
                loadHtml("aa_template");
                mobileUiLoaded = AppState.MobileUiVersion;
            }
            else
            {
                ExecJS("addMessage('on appearing - already loaded');");
            }
            return Task.CompletedTask;
        }
        protected override void OnDisappearing()
        {
            ExecJS("addMessage('OnDisappearing');");
            base.OnDisappearing();

        }
    }
}
