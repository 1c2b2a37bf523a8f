/*
 * Modal page that shows info JSON, either given directly or serialized from an InfoModal. The JSON
 * is held until the page script calls "ShowInfoModal", then escaped and passed to dataLoadedJson,
 * and "CloseModal" pops the modal.
 */
using System;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.ApplicationModel;

namespace AttendMobile;

public class InfoModalPage : AttendContentPage
{
	private string _jsonInfo = "";
	
	/// <summary>
	/// The string is expected to be JSON already and is stored unchanged.
	/// </summary>
	public InfoModalPage(string jsonInfo) : base (false)
	{
		_jsonInfo = jsonInfo;
	}
	
	public InfoModalPage(InfoModal infoModal) : base (false)
	{
		_jsonInfo = System.Text.Json.JsonSerializer.Serialize(infoModal);
	}
	

	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "ShowInfoModal":
				ShowInfoModal();
				break;
			case "CloseModal":
				await Navigation.PopModalAsync();
				break;
		}
	}

	public void ShowInfoModal() {
		var build = "dataLoadedJson('" + JsonUtil.SafeJson(_jsonInfo) + "');";
		ExecJS(build);
	}

	
	public override Task WebViewReady()
	{
		loadHtml("infoModal");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}
}
