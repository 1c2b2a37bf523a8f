/*
 * Edits or adds one item in a child's red or green ball list in a web view. LoadChildListItem
 * looks up the item by the id given to the constructor. If there is none, it finds or creates the
 * list named by _listId for the selected child and builds a blank item for it. Saving or deleting
 * stores the change, marks that list's items dirty, flags new data for sync and closes the page.
 */
using AttendMobile.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class TcInvSuitEditPage : AttendContentPage
{
    private Guid _cliId;
    private ChildListItem _childListItem { get; set; }
    /// <summary>
    /// The constructor always overwrites this initial value with the caller's list id.
    /// </summary>
    private string _listId { get; set; } = "redballs";

    public TcInvSuitEditPage(Guid cliId, string listId) : base(false)
    {
        _cliId = cliId;
        _listId = listId;
    }
    #region MOBILE_HOOKS

    public override Task WebViewReady()
    {
        loadHtml("tcInvSuitEdit");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "LoadChildListItem":
                await LoadChildListItem();
                break;
            case "ChildListItemSave":
                // The deserialized item replaces the loaded one and is the item SaveTcInvSuit
                // stores.
                _childListItem = DeserializeMhData<ChildListItem>(data);
                if (_childListItem == null) return;

                await SaveTcInvSuit();
                break;
            case "DeleteBall":
                var confrimAlert = DeserializeMhData<ConfrimAlert>(data);
                if (confrimAlert == null) return;
                await DeleteBall(confrimAlert);
                break;
            case "CloseView":
                await Navigation.PopAsync();
                break;
        }
    }
    #endregion
    #region MOBILE_CALLABLE
    private async Task LoadChildListItem()
    {
        var childId = AppState.SelectedChildId;
        _childListItem = await App.Repo.ChildListItemGet(_cliId);
        if (_childListItem == null)
        {
            var childList = await App.Repo.ChildListGet(_listId, childId);
            // A list created just now has no items, so the new item gets sort order 9999. An
            // existing list gets its next sort order from the repository instead.
            int sortOrder = 9999;
            if (childList == null)
            {
                childList = new ChildList()
                {
                    id = Guid.NewGuid(),
                    listId = _listId,
                    childId = AppState.SelectedChildId,
                    isDeleted = false,
                };

                // The list is saved at once, so the new item's childListId refers to a stored list
                // even if the item itself is never saved.
                await App.Repo.ChildListSave(childList);
            }
            else
            {
                sortOrder = await App.Repo.ChildListItemNextSortOrder(childList.id);
            }
            _childListItem = new ChildListItem()
            {
                id = Guid.NewGuid(),
                childListId = childList.id,
                itemValue = "",
                sortOrder = sortOrder
            };
        }

        var clie = new ChildListItemEdit() { listId = _listId, childListItem = _childListItem };

        string clieJson = SafeJson(JsonSerializer.Serialize(clie));
        string js = $"dataLoadedJson('{clieJson}');";

        ExecJS(js);
    }

    private async Task SaveTcInvSuit()
    {
        await App.Repo.ChildListItemSave(_childListItem);
        await App.Repo.ChildListItemsSetDirty(_childListItem.childListId);
        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }

    private async Task DeleteBall(ConfrimAlert confrimAlert)
    {
        bool answer = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel); if (answer) {
            // Deletes by the constructor's id. The dirty mark uses the childListId of
            // _childListItem as it was last loaded.
            await App.Repo.ChildListItemDelete(_cliId);
            await App.Repo.ChildListItemsSetDirty(_childListItem.childListId);
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }

    }
    #endregion
}
