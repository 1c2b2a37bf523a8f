/*
 * Edits or deletes one incentive in a web view. The web view asks for it with GetIncentive, which
 * sends the stored ChildReinforcer for _iId to dataLoadedJson. Save stores the returned object as
 * sent, and TcDeleteIncentive removes _iId after the user accepts a native alert. Both writes set
 * NewDataForSync and pop the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class TcIncentiveEditPage : AttendContentPage
    {
        private Guid _iId;

        public TcIncentiveEditPage(Guid iId) : base(false)
        {
            _iId = iId;
        }

        public override Task WebViewReady()
        {
            loadHtml("tcIncentiveEdit");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                // On this page only "GetIncentive" triggers loading; a "LoadData" call falls
                // through the switch and does nothing.
                case "GetIncentive": await LoadData(); break;
                case "Save":
                    var incentive = DeserializeMhData<ChildReinforcer>(data);
                    if (incentive == null)
                        return;
                    // Unlike TcIncentiveAddPage, this page does not overwrite childId, so the
                    // payload's own child id is what gets saved.
                    await SaveIncentive(incentive);
                    break;
                case "TcDeleteIncentive":
                    var delIncentive = DeserializeMhData<ConfrimAlert>(data);
                    if (delIncentive == null)
                        return;

                    await TcDeleteIncentive(delIncentive);
                    break;
                case "CloseView": await Navigation.PopAsync(); break;
            }
        }

        private async Task LoadData()
        {
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(await App.Repo.ChildReinforcerGet(_iId)));
            var js = "dataLoadedJson('" + json + "');";
            ExecJS(js);
        }

        private async Task SaveIncentive(ChildReinforcer incentive)
        {
            await App.Repo.ChildReinforcerSave(incentive);
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }

        private async Task TcDeleteIncentive(ConfrimAlert confrimAlert)
        {
            var response = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
            if (response)
            {
                // Removes the incentive by the page's own id, not by anything in the alert
                // payload.
                await App.Repo.ChildReinforcerDelete(_iId);
                App.Repo.NewDataForSync = true;
                await Navigation.PopAsync();
            }
        }
    }
}
