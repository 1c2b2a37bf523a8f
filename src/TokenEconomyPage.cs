/*
 * Shows the selected child's token ledger one page at a time, along with the token balance and the
 * rewards that can be cashed in. WebViewReady captures the child id and whether tokens are in use
 * before loading the page. When tokens are off, ledger and balance requests send nothing, and a
 * reinforcer request calls useTokensNotActive instead. Cashing in a reward or adding an adjustment
 * resets the page number to 0 and sets NewDataForSync.
 */
namespace AttendMobile;

public class TokenEconomyPage : AttendContentPage
{
	/// <summary>
	/// Zero-based ledger page. NextPage increments it with no upper bound, and PrevPage stops at 0.
	/// </summary>
	private int        _pageNumber =  0;
	public  int        _childId;
	private bool       _useToken       = false;

	public TokenEconomyPage() : base(false)
	{
	}
	
	public override async Task WebViewReady()
	{
		// The child id is captured here, so a later change to AppState.SelectedChildId is not seen
		// until WebViewReady runs again.
		_childId = AppState.SelectedChildId;
		_useToken = await App.Repo.UseTokenGet(_childId);
		loadHtml("tokenEconomy");
		mobileUiLoaded = AppState.MobileUiVersion;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		// Refreshes the ledger on each appearance once the UI has loaded, for example on returning
		// from the adjustment page.
		if (mobileUiLoaded == AppState.MobileUiVersion)
		{
			await TokensGetLedger();
		}
	}

	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "TokenReinforcersGet":
				await TokenReinforcersGet();
				break;
			case "TokensGetLedger":
				await TokensGetLedger();
				break;
			case "NextPage":
				_pageNumber++;
				await TokensGetLedger();
				break;
			case "PrevPage":
				if( _pageNumber > 0 ) {
					_pageNumber--;
					await TokensGetLedger();
				}
				break;
			case "CashInToken":
				_pageNumber = 0;
				App.Repo.NewDataForSync = true;
				var rewardId = Guid.Parse(data.ToString());
				await App.Repo.ChildTokenLedgerCashInReward(_childId, rewardId);
				await TokensGetLedger();
				break;
			case "AddAdjustment":
				_pageNumber = 0;
				App.Repo.NewDataForSync = true;
				// The page number is reset before the push so that the refresh in OnAppearing
				// shows the first ledger page.
				await Navigation.PushAsync(new TokenEconomyAdjustmentPage());
				break;
		}

	}
	
	private async Task TokenReinforcersGet() {
		if( !_useToken ) {
			ExecJS("useTokensNotActive();");
			return;
		}
		var tr = await App.Repo.ChildTokenReinforcersGet(_childId);
		var jsonRes = JsonUtil.SafeJson( System.Text.Json.JsonSerializer.Serialize(tr));
		var build = "renderTokenReinforcersJson('"+jsonRes+"');";
		ExecJS(build);
	}
	
	private async Task TokensGetLedger() {
		if( _useToken ) {
			var ledger = await App.Repo.GetTokenLedger(_childId, _pageNumber);
			var json = JsonUtil.SafeJson( System.Text.Json.JsonSerializer.Serialize(ledger) );
			var build = $"tokenLedgerSetJson({_pageNumber}, '{json}');";
			ExecJS(build);
			// The balance is sent after the ledger. This call is not awaited, so TokensGetLedger
			// can return before setTokenBalance runs.
			TokenBalanceGet();
		}
	}
	private async Task TokenBalanceGet() {
		if (_useToken) {
			var balance = await App.Repo.ChildTokenBalanceGet(_childId);
			string build = $"setTokenBalance({balance});";
			ExecJS(build);
		}
	}
}
