/*
 * Shows one caregiver, chosen by the constructor id, and lets the user change its active status or
 * delete it. GetCaregiver reads the caregiver, its children and the parent's children from
 * App.Repo. It caches the caregiver in _caregiver and sends all three to the page as JSON. Save
 * and delete then change that cached object, so they rely on the load having happened. Changes go
 * to the web service first and reach App.Repo only if that call returns without throwing.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;

namespace AttendMobile
{
    public class CaregiverViewPage : AttendContentPage
    {
        /// <summary>
        /// Set when a save or delete found the device offline; OnAppearing then reloads the
        /// caregiver.
        /// </summary>
        bool updatePageData;

        int _caregiverId;

        Caregiver _caregiver;

        public CaregiverViewPage(int CaregiverId) : base(false)
        {
            _caregiverId = CaregiverId;
        }

        public override Task WebViewReady()
        {
            loadHtml("caregiverView");

            mobileUiLoaded = AppState.MobileUiVersion;

            return Task.CompletedTask;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (updatePageData)
                await GetCaregiver();
        }

        public async override Task MobileHook(string method, Object data)
        {
            switch (method)
            {
                case "GetCaregiver":
                    await GetCaregiver();
                    break;
                case "SaveCaregiver":
                    var caregiverData = DeserializeMhData<CaregiverData>(data);
                    // Null payloads are dropped without any reply to the page.
                    if (caregiverData == null)
                        break;
                    await SaveCaregiver(caregiverData);
                    break;
                case "DeleteCaregiver":
                    var confrimAlert = DeserializeMhData<ConfrimAlert>(data);
                    if (confrimAlert == null)
                        break;
                    await DeleteCaregiverConfirm(confrimAlert);
                    break;
                case "Cancel":
                    // Cancel and Done both leave without saving.
                    await Navigation.PopAsync();
                    break;
                case "Done":
                    await Navigation.PopAsync();
                    break;
            }
        }

        private async Task SaveCaregiver(CaregiverData caregiverData)
        {
            if (!AppState.IsOnline)
            {
                updatePageData = true;
                ExecJS("setOnline(false);");
                return;
            }

            try
            {
                // Only isActive is copied onto the cached caregiver; the full payload goes to the
                // server, but local storage is written from the cached object, of which only this
                // field changes.
                _caregiver.isActive = caregiverData.caregiver.isActive;
                await App.WebService.SaveCaregiver(caregiverData);
                await App.Repo.CaregiverSave(_caregiver);
                AppState.attendMainPagesNeedReload[AppState.TAB_CONNECT] = true;
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                ExecJS($"serverError('{JsonUtil.SafeJson(ex.Message)}')");
            }
        }

        /// <summary>
        /// Works from App.Repo alone, with no AppState.IsOnline check.
        /// </summary>
        private async Task GetCaregiver()
        {
            _caregiver = await App.Repo.CaregiverGet(_caregiverId);

            var caregiverData = new CaregiverData()
            {
                caregiver = _caregiver,
                caregiverChildren = await App.Repo.CaregiverChildrenGet(_caregiverId),
                parentChildren = await App.Repo.GetChildrenAsParentChild()
            };

            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(caregiverData));
            var js = $"dataLoadedJson('{json}');";
            ExecJS(js);
        }

        private async Task DeleteCaregiverConfirm(ConfrimAlert confrimAlert)
        {
            // Only an accept press in this alert continues to the delete.
            var userPress = await DisplayAlert(confrimAlert.title,
                confrimAlert.message,
                confrimAlert.accept,
                confrimAlert.cancel);

            if (userPress)
            {
                if (!AppState.IsOnline)
                {
                    updatePageData = true;
                    ExecJS("setOnline(false);");
                    return;
                }

                // The delete request carries the signed-in user as parentId.
                _caregiver.parentId = AppState.UserId;
                try
                {
                    await App.WebService.DeleteCaregiver(_caregiver);
                    // Once the server delete succeeds, the local copy is made both deleted and
                    // inactive, saved, and the Connect tab is flagged for reload.
                    _caregiver.isDeleted = true;
                    _caregiver.isActive = false;
                    await App.Repo.CaregiverSave(_caregiver);
                    AppState.attendMainPagesNeedReload[AppState.TAB_CONNECT] = true;
                    await Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    ExecJS($"serverError('{JsonUtil.SafeJson(ex.Message)}')");
                }
            }
        }
    }
}
