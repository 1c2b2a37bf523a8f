/*
 * Adds or edits one FCT record for the selected child in a web view, with the new flag choosing
 * both the HTML page (fctAdd or fctEdit) and the data path. GetFCT sends a blank record with the
 * preset id or the stored one, together with the child and the primary-parent flag. SaveFCT writes
 * the record back, and DeleteFCTConfirm deletes only after a native confirmation dialog. Each
 * completed save or delete marks data for sync and pops the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class FctEditPage : AttendContentPage
{
    #region properties and fields
    private Guid _fctId { get; set; }
    private bool _isNew { get; set; }
    #endregion

    public FctEditPage(bool isNew, Guid fctId) : base(false)
    {
        _fctId = fctId;
        _isNew = isNew;
    }

    public override Task WebViewReady()
    {
        if (_isNew)
        {
            loadHtml("fctAdd");
        }
        else
        {
            loadHtml("fctEdit");
        }
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetFCT":
                await GetFCT();
                break;

            case "SaveFCT":
                var fct = DeserializeMhData<Fct>(data);
                if (fct != null)
                {
                    await SaveFct(fct);
                }
                break;

            case "DeleteFCTConfirm":
                var confirmAlert = DeserializeMhData<ConfrimAlert>(data);
                if (confirmAlert != null)
                {
                    await DeleteFCTConfirm(confirmAlert);
                }
                break;
        }
    }

    private async Task GetFCT()
    {
         // if not new fct then we need to get data from the local database
        Fct? fct;
        if (_isNew)
        {
            // A blank record carrying the id chosen by the caller, with empty texts and not
            // deleted.
            fct = new Fct
            {
                id = _fctId,
                childId = AppState.SelectedChildId,
                isDeleted = false,
                targetedBehavior = "",
                communicationStrategy = ""
            };
        }
        else
        {
            fct = await App.Repo.FctGet(_fctId);
        }

        var child = await App.Repo.ChildGetSelected();

        var fctEditData = new FctEditData
        {
            child = child,
			fct = fct,
			isPrimary = AppState.IsPrimaryParent
		};

        var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(fctEditData));
        var jsFunction = "fctLoadedJson('" + jsonData + "');";
        ExecJS(jsFunction);
    }

    private async Task SaveFct(Fct fct)
    {
        if (_isNew)
        {
            // This will create a communication skill, and its associated outcomes for the child, 
            // based on the outcomes for the child created on the server when the child was first made. 
            // This must be done before saving the FCT.
            await App.Repo.CommunicationSkillSave(fct.childId, fct.communicationSkill);
        }
        // Now save the fct
        await App.Repo.FctSave(fct);     

        // Set after both writes, so it is reached only if neither CommunicationSkillSave nor
        // FctSave throws.
        App.Repo.NewDataForSync = true;

        await Navigation.PopAsync();
    }

    private async Task DeleteFCTConfirm(ConfrimAlert confrimAlert)
    {
        // DisplayAlert returns true only when the accept button is tapped; cancelling leaves the
        // record and the page as they are.
        var confirmDelete = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        if (confirmDelete)
        {
            // Deletes by the page's own id, not by any id in the hook payload.
            await App.Repo.FctDelete(_fctId);

            App.Repo.NewDataForSync = true;

            await Navigation.PopAsync();
        }
    }
}
