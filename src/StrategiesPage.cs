/*
 * Shows and saves which strategies are chosen for the selected child. The list with its selection
 * flags is read from the repository and sent to the page. On save, each entry is written through
 * ChildStrategySet with its isSelected value, then new sync data is flagged and the page closes.
 * Info buttons open InfoModalPage modally, passing the hook data as text.
 */
using AttendMobile.Models;
using System;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace AttendMobile
{
    public class StrategiesPage : AttendContentPage
    {
        public StrategiesPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("strategies");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "Cancel":
                    await Navigation.PopAsync();
                    break;

                case "InfoModal":
                    await Navigation.PushModalAsync(new InfoModalPage(data.ToString()));
                    break;

                case "GetChildStrategies":
                    await GetChildStrategies();
                    break;

                case "SaveStrategies":
                    var childStrategiesWithSelected = DeserializeMhData<ChildStrategiesWithSelected>(data);
                    if (childStrategiesWithSelected != null)
                    {
                        await SaveStrategies(childStrategiesWithSelected);
                    }
                    break;
            }
        }
        private async Task GetChildStrategies()
        {
            // The selected child id is read once and used both as the childId sent to the page and
            // for the repository query.
            int id = AppState.SelectedChildId;

            var childStrategiesWithSelected = new ChildStrategiesWithSelected
            {
                userId = AppState.UserId,
                isPrimary = AppState.IsPrimaryParent,
                childId = id,
                strategiesWithSelected = await App.Repo.ChildStrategiesForChild(id)
            };
            string str = JsonUtil.SafeJson(JsonSerializer.Serialize(childStrategiesWithSelected, new JsonSerializerOptions()));
            string script = "mobleDataCallback('" + str + "');";
            ExecJS(script);
        }

        private async Task SaveStrategies(ChildStrategiesWithSelected childStrategiesWithSelected)
        {
            // Every strategy in the submitted list is written, selected or not; isSelected is
            // passed along for ChildStrategySet to act on.
            foreach (var strategy in childStrategiesWithSelected.strategiesWithSelected)
            {
                // Each record is built new with isDeleted false and SyncStatus.New; its childId
                // comes from the submitted data, not from AppState.
                var childStrategy = new ChildStrategy()
                {
                    strategyId = strategy.strategyId,
                    childId = childStrategiesWithSelected.childId,
                    isDeleted = false,
                    syncStatus = SyncStatus.New
                };
                await App.Repo.ChildStrategySet(strategy.isSelected, childStrategy);

            }

            // Set only after all strategies are written, so one save raises the flag once.
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }
}
