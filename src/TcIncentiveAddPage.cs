/*
 * Adds an incentive for the selected child from a web view. The Save payload is deserialized to a
 * ChildReinforcer, given the selected child's id and stored through App.Repo; the page then sets
 * NewDataForSync and pops.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class TcIncentiveAddPage : AttendContentPage
    {
        public TcIncentiveAddPage(Guid incentiveId) : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("tcIncentiveAdd");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "Save":
                    // A payload that deserializes to null ends the call with nothing saved.
                    var incentive = DeserializeMhData<ChildReinforcer>(data);
                    if (incentive == null)
                        return;

                    // The child id is set here rather than taken from the payload, so the
                    // incentive always belongs to AppState.SelectedChildId.
                    incentive.childId = AppState.SelectedChildId;

                    await SaveIncentive(incentive);
                    break;
                case "CloseView": await Navigation.PopAsync(); break;
            }
        }

        private async Task SaveIncentive(ChildReinforcer incentive)
        {
            await App.Repo.ChildReinforcerSave(incentive);
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }
}
