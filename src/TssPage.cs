/*
 * Lists the Ts records with the primary-parent flag and opens TsEditPage to add or edit one. After
 * the first load, the list is reloaded whenever the page appears, so changes made in the edit page
 * show on return.
 */
using AttendMobile.Models;
using System;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace AttendMobile
{
    public class TssPage : AttendContentPage
    {
        /// <summary>
        /// Stays false until the first GetTss has sent its data, so OnAppearing does not reload
        /// before the page has asked for the list.
        /// </summary>
        private bool updateOnAppear = false;
        public TssPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("tss");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The reload is not awaited, so OnAppearing returns before the data reaches the page.
            if (updateOnAppear)
                _ = GetTss();
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetTSS":
                    await GetTss();
                    break;
                case "EditTS":
                    // Guid.Parse throws if the hook data is not a valid Guid string.
                    Guid tsId = Guid.Parse(data.ToString());
                    await Navigation.PushAsync(new TsEditPage(false, tsId));
                    break;
                case "AddTS":
                    // A new id is generated here, and TsEditPage uses it as the id of the new
                    // record.
                    await Navigation.PushAsync(new TsEditPage(true, Guid.NewGuid()));
                    break;
            }
        }

        private async Task GetTss()
        {
            var TssData = new TsData
            {
                tss = await App.Repo.TssGet(),
                isPrimary = AppState.IsPrimaryParent
            };

            string str = JsonUtil.SafeJson(JsonSerializer.Serialize(TssData, new JsonSerializerOptions()));
            string script = "dataLoadedJson('" + str + "');";
            ExecJS(script);
            updateOnAppear = true;
        }
    }
}
