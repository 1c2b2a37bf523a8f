/*
 * Records the scoring of one earn entry in a web view. LoadData sends the stored TcEarn for _eId
 * to dataLoadedJson. SaveEarnScore saves the edited TcEarn, switches off its notification once all
 * three rewards are given, then sets NewDataForSync and pops the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class TcEarnScorePage : AttendContentPage
    {
        private Guid _eId;

        public TcEarnScorePage(Guid EId) : base(false)
        {
            _eId = EId;
        }

        public override Task WebViewReady()
        {
            loadHtml("tcEarnScore");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "LoadData": await LoadData(); break;
                case "SaveEarnScore":
                    var earnScore = DeserializeMhData<TcEarn>(data);
                    if (earnScore is null)
                        return;

                    await SaveEarnScore(earnScore);
                    break;
                case "CloseView": await Navigation.PopAsync(); break;
            }
        }

        private async Task LoadData()
        {
            // Whatever TcEarnGet returns for _eId is serialized unchanged; this page builds no new
            // entry.
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(await App.Repo.TcEarnGet(_eId)));
            var js = "dataLoadedJson('" + json + "');";
            ExecJS(js);
        }

        private async Task SaveEarnScore(TcEarn earnScore)
        {
            await App.Repo.TcEarnSave(earnScore);

            // if all rewards are given, deactivate the notification if it is set
            if(earnScore.rewardGiven1 && earnScore.rewardGiven2 && earnScore.rewardGiven3)
            {
                // The notification is found by the earn's own id and only set inactive, not
                // deleted. With fewer than three rewards given, it is left as it was.
                var notif = await App.Repo.NotificationGetForEntitiy(earnScore.id);
                if(notif is not null)
                {
                    notif.isActive = false;
                    await App.Repo.NotificationDTSave(notif);
                }
            }


            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }
}
