/*
 * Records a manual token adjustment for the selected child from a web view. The script sends a
 * value and a note, the adjustment is added to the child's token ledger, new data is flagged for
 * sync and the page closes.
 */
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class TokenEconomyAdjustmentPage : AttendContentPage
{
	public TokenEconomyAdjustmentPage() : base(false)
	{
	}

    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("tokenEconomyAdjustment");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "AddAdjustment":
                var adj = DeserializeMhData<Adjustment>(data);
                await App.Repo.ChildTokenLedgerAddAdjustment(AppState.SelectedChildId, adj.value, adj.note);
                App.Repo.NewDataForSync = true;
                await Navigation.PopAsync();
                break;
        }
    }

    
    #endregion
}
/// <summary>
/// Shape of the AddAdjustment payload: value and note are passed to the ledger as they arrive.
/// </summary>
public class Adjustment
{
    public int value { get; set; }
    public string note { get; set; }
}
