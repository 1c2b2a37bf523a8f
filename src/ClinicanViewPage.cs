/*
 * Shows one parent–clinician link and lets the user grant or withdraw the clinician's permission.
 * GetParentClinician loads the record into _parentClinician and sends it to the page.
 * SetHasPermission then edits that cached record, so it needs the load first. Changes are saved
 * only to App.Repo and marked for the next sync.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;

namespace AttendMobile
{
    public class ClinicanViewPage : AttendContentPage
    {
        int _clinicianId;

        ParentClinician? _parentClinician;

        public ClinicanViewPage(int ClinicianId) : base(false)
        {
            _clinicianId = ClinicianId;
        }

        public override Task WebViewReady()
        {
            loadHtml("clinicianView");

            mobileUiLoaded = AppState.MobileUiVersion;

            return Task.CompletedTask;
        }

        public async override Task MobileHook(string method, Object data)
        {
            switch (method)
            {
                case "GetParentClinician":
                    await GetParentClinician();
                    break;
                case "SaveHasPermission":
                    // bool.Parse accepts "true" or "false" in any letter case and throws on any
                    // other text.
                    bool hasPermission = bool.Parse(data.ToString()!);
                    await SetHasPermission(hasPermission);
                    break;
                case "Cancel":
                    await Navigation.PopAsync();
                    break;
            }
        }

        private async Task SetHasPermission(bool hasPermission)
        {
            // An unchanged value skips the save, the reload flag and the sync flag; the page
            // closes in either case.
            if (hasPermission != _parentClinician!.hasPermission)
            {
                _parentClinician.hasPermission = hasPermission;
                await App.Repo.ParentClinicianSave(_parentClinician);
                AppState.attendMainPagesNeedReload[AppState.TAB_CONNECT] = true;
                // NewDataForSync marks the change for upload; nothing is sent to the server here.
                App.Repo.NewDataForSync = true;
            }

            await Navigation.PopAsync();
        }

        private async Task GetParentClinician()
        {
            _parentClinician = await App.Repo.ParentClinicianGet(_clinicianId);
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(_parentClinician));
            var js = $"dataLoadedJson('{json}');";
            ExecJS(js);
        }
    }
}
