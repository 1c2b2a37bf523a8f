/*
 * Lets the user pick a photo or a video, copies it into the cache folder, shrinks or re-encodes it
 * into AppState.UiFolder under a new name, uploads it, and passes the new name to the caller's
 * callback. The web page drives the flow through MobileHook. "GetTitleAndDoPick" sets the title
 * and opens the picker chosen by the constructor's mediaAction: 1 opens the photo picker and any
 * other value opens the video picker. Encoding and upload progress are pushed to the page as
 * JavaScript calls, and each is throttled by its own last-sent percentage field. After a
 * successful upload the page pops itself and only then invokes the callback with the generated
 * file name.
 */
using AttendMobile.Models;

namespace AttendMobile;

public class AddMediaPage : AttendContentPage
{
	private bool returningFromSettings = false;
	private string  _mediaFileName;
	public Action<string> _MediaAddedAction { get; set;}
	/// <summary>
	/// A value of 1 selects the photo picker and any other value selects the video picker. The raw
	/// number is also passed to the page's setTitle.
	/// </summary>
	private int      _mediaAction = 1;
	/// <summary>
	/// Both progress fields start at -1, so the first reported percentage, including 0, always
	/// differs from the stored value and is sent to the page.
	/// </summary>
	private int      _lastEncodeProgress = -1;
	private int      _lastUploadProgress = -1;
	public AddMediaPage(int mediaAction, Action<string> MediaAddedAction) : base (false)
	{
		_mediaAction = mediaAction;
		_MediaAddedAction = MediaAddedAction;
	}
	
	public override Task WebViewReady()
	{
		loadHtml("addMedia");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// Reloads addMedia only after WebViewReady has stored the current UI version, so the first
		// appearance does not load the page twice but later appearances load it again.
		if (mobileUiLoaded == AppState.MobileUiVersion )
		{
			loadHtml("addMedia");
		}
	}

	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "GetTitleAndDoPick":
				ExecJS($"setTitle({_mediaAction});");
				if (_mediaAction == 1)
				{
					await PickPhoto();
				}
				else
				{
					await PickVideo();
				}
				break;
			case "GoToSettings":
				returningFromSettings = true;
				AppInfo.ShowSettingsUI();
				break;
			case "Cancel":
				await Navigation.PopAsync();
				break;
		}
	}

	private async Task PickPhoto()
	{
		var options = new MediaPickerOptions { Title = "Pick a Photo" };
		// The picker returns null when the user cancels, and in that case nothing further happens.
		var r = await MediaPicker.Default.PickPhotoAsync(options);
		if (r != null)
		{
			// The picked file is first copied into the cache under the picker's own file name, so
			// that it has a local path to measure and shrink.
			var localFilePath =  Path.Combine(FileSystem.CacheDirectory, r.FileName);
			using var sourceStream = await r.OpenReadAsync();
			// The stored name has the form userId_guid.jpg, where the "N" format gives 32 hex
			// digits without hyphens. The same name is used for the file in UiFolder, for the
			// upload and for the callback.
			var pFileName = $"{AppState.UserId}_{Guid.NewGuid():N}.jpg";
			var outFileNameAndPath = Path.Combine(AppState.UiFolder, pFileName);
			using (FileStream localFileStream = File.Create(localFilePath))
			{
				await sourceStream.CopyToAsync(localFileStream);
				localFileStream.Close();
				sourceStream.Close();
				sourceStream.Dispose();
				localFileStream.Dispose();

				var orgFileInfo = new FileInfo(localFilePath);
				var lengthInBytes = orgFileInfo.Length;
				var lengthDisplay = fileSizeDisplay(lengthInBytes);
				AbConsole.Log("MEDIA","The File is : " + lengthInBytes + " bytes");
				AbConsole.Log("MEDIA", "The IMAGE is : " + lengthDisplay);
			    MediaService mediaService = new MediaService();
			    // ShrinkImageJpgAsync writes the smaller JPEG to outFileNameAndPath and reports
			    // success as a bool.
			    var sResult = await mediaService.ShrinkImageJpgAsync(localFilePath, outFileNameAndPath);
				if( sResult ) {
					AbConsole.Log("MEDIA", "Shurnk good");
					var compFile = new FileInfo(outFileNameAndPath);
					var cLen = compFile.Length;
					var compDisplay = fileSizeDisplay(cLen);
					AbConsole.Log("MEDIA", "The COMPRESSED is : " + outFileNameAndPath);
					AbConsole.Log("MEDIA", "The COMPRESSED is : " + cLen + " bytes");
					AbConsole.Log("MEDIA", "The COMPRESSED is : " + compDisplay);
					// Upload progress is routed to this page before uploading, and the explicit 0
					// call shows 0% right away.
					UploadHelper.uploadProgress = uplodProgess;
					uplodProgess(0, 100);
					var uf2 = await UploadHelper.UploadMediaFile2(outFileNameAndPath, pFileName);
					if (!uf2.success)
					{
						// The server's error text is escaped with SafeJson before it is embedded
						// in the single-quoted JavaScript argument to fileError. The page stays
						// open so the user sees the error.
						var jsErr = "fileError('" + JsonUtil.SafeJson(uf2.errorMessage) + "');";
						ExecJS(jsErr);
						return;
					}
					
					// The page is popped before the callback runs, so the caller receives the name
					// after this page has left the stack.
					await Navigation.PopAsync();
					if ( this._MediaAddedAction != null ) {
						_MediaAddedAction(pFileName);
					}
				} else {
					AbConsole.Log("MEDIA", "Shrunk falid");
					DisplayAlert("ERROR", "The photo could not be shrunk", "OK");
				}

				// Removes the cache copy. The shrunk file in UiFolder is kept.
				File.Delete(localFilePath);
			}
		}

	}
	private async Task PickVideo()
	{
		var options = new MediaPickerOptions { Title = "Pick a Video" };
		var r = await MediaPicker.Default.PickVideoAsync(options);
		if (r != null)
		{
			var localFilePath =  Path.Combine(FileSystem.CacheDirectory, r.FileName);
			using var sourceStream = await r.OpenReadAsync();
			using (var localFileStream = File.Create(localFilePath))
			{

				await sourceStream.CopyToAsync(localFileStream);
				localFileStream.Close();
				sourceStream.Close();
				sourceStream.Dispose();
				localFileStream.Dispose();
				var pFileName = $"{AppState.UserId}_{Guid.NewGuid():N}.mp4";
				var outFileNameAndPath = Path.Combine(AppState.UiFolder, pFileName);
				var orgFileInfo = new FileInfo(localFilePath);
				var lengthInBytes = orgFileInfo.Length;
				var lengthDisplay = fileSizeDisplay(lengthInBytes);
				AbConsole.Log("MEDIA","The VIDEO is : " + lengthInBytes + " bytes");
				AbConsole.Log("MEDIA", "The VIDEO is : " + lengthDisplay);
				MediaService mediaService = new MediaService();
				// ShrinkToMp4Async reports percentages through encodeProgress and returns a result
				// with success and errorMessage.
				var compRes = await mediaService.ShrinkToMp4Async(localFilePath, outFileNameAndPath, encodeProgress);
				AbConsole.Log("MEDIA", "Convert Res: " + compRes.success);
				if (compRes.success)
				{
					
					var compFile = new FileInfo(outFileNameAndPath);
					var compLen = compFile.Length;
					var compDisplay = fileSizeDisplay(compLen);
					AbConsole.Log("MEDIA", "The COMPRESSED is : " + outFileNameAndPath);
					AbConsole.Log("MEDIA", "The COMPRESSED is : " + compLen + " bytes");
					AbConsole.Log("MEDIA", "The COMPRESSED is : " + compDisplay);
					UploadHelper.uploadProgress = uplodProgess;
					uplodProgess(0, 100);
					var uv2 = await UploadHelper.UploadMediaFile2(outFileNameAndPath, pFileName);
					if (!uv2.success)
					{
						var vidErrorMobile = "fileError('" + JsonUtil.SafeJson(uv2.errorMessage) + "');";
						ExecJS(vidErrorMobile);
						return;
					}
					
					await Navigation.PopAsync();
					if ( this._MediaAddedAction != null ) {
						_MediaAddedAction(pFileName);
					}
				}
				else
				{
					DisplayAlert("ERROR", "The conver faild: " + compRes.errorMessage, "OK");
				}
				File.Delete(localFilePath);

			}
		}

	}
	
	/// <summary>
	/// Picks the largest unit whose 1024-based threshold the size reaches and formats it with two
	/// decimals. For example, 1,572,864 bytes divided by 1,048,576 gives "1.50 MB", and 500 bytes
	/// gives "500.00 BYTE".
	/// </summary>
	private string fileSizeDisplay(long lengthInBytes) {
		var flen = Convert.ToDouble(lengthInBytes);
		double res;
		string unitType = "";
		// Calculate the size
		if (flen >= (1024 * 1024 * 1024))
		{
			// Gigabyte
			res = flen / (1024 * 1024 * 1024);
			unitType = "GB";
		}
		else if (flen >= (1024 * 1024))
		{
			// Megabyte
			res = flen / (1024 * 1024);
			unitType = "MB";
		}
		else if (flen >= (1024))
		{
			// Kilobyte
			res = flen / (1024);
			unitType = "KB";
		}
		else
		{
			// Byte
			res = flen;
			unitType = "BYTE";
		}
		return res.ToString("0.00") + " " + unitType ;
	}
	
	public void encodeProgress(double progress)
	{
		// Truncates the progress to an integer and calls videoProcessing only when that integer
		// changes, so values of 12.3 and 12.9 produce a single call.
		var iprog = (int)progress;
		if (iprog != _lastEncodeProgress)
		{
			_lastEncodeProgress = iprog;
			var jsprog = $"videoProcessing({_lastEncodeProgress});";
			ExecJS(jsprog);
		}

	}
	
	public void uplodProgess(long bytesSent, long totalSize )
    {
		// Converts to a percentage that Convert.ToInt32 rounds, then caps 100 to 99. For example,
		// 999 of 1000 bytes gives 99.9, which rounds to 100 and is then shown as 99.
		var d = ((double)bytesSent / (double)totalSize)*100;
		var progress = Convert.ToInt32(d);
		if (progress == 100) { progress = 99;}

		if (progress != _lastUploadProgress )
		{
			_lastUploadProgress = progress;
			// The JavaScript call is marshalled onto the main thread.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				var jsprog = $"uploadProcessing({progress});";
				ExecJS(jsprog);
			});
		}
    }


}
