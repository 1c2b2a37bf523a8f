/*
 * Shows a media file, either from the local UI folder or from the server, and also holds Android
 * helpers that shrink a JPEG to a maximum side length with its EXIF rotation applied. The
 * constructor checks once whether the file exists locally. WebViewReady then loads either
 * viewMediaLocal or the server's ViewMediaMobile URL, built from the server URL, user id and file
 * name. ImageResizerStatic.ShrinkImage reads the orientation, resizes and rotates the image, and
 * writes the JPEG, logging and returning false on any exception.
 */
namespace AttendMobile;

public class ViewMediaPage : AttendContentPage
{
	bool       _existsLocally = false;
    string     _fileName = "";
	public ViewMediaPage(string fileName) : base(false)
	{
		_fileName = fileName;
        var fileAndPath = Path.Combine(AppState.UiFolder, _fileName);
        // Existence is checked only here, so a file added or removed later does not change which
        // source WebViewReady uses.
        _existsLocally = File.Exists(fileAndPath);
	}

	protected override void OnDisappearing()
	{
		// Replaces the content with the empty page when the page is left.
		loadHtml("empty");
        base.OnDisappearing();
	}
	
	public override Task WebViewReady()
	{
		if ( _existsLocally ) {
			loadHtml("viewMediaLocal");
		}
		else {
			// The file name is inserted into the URL path as it stands.
			var remoteMediaUrl = $"{App.WebService.ServerUrl}/Media2/ViewMediaMobile/{AppState.UserId}/{_fileName}";
			loadUrl(remoteMediaUrl);
		}
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}
    
    public override Task MobileHook(string method, object data)
    {
        switch (method) {
            case "GetMediaFile":
                GetMediaFile();
                break;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends the media type derived from the file name and the escaped file name to showMedia.
    /// </summary>
    public void GetMediaFile() {
        int mediaType = FileUtils.MediaTypeForFile(_fileName);
        var build = $"showMedia({mediaType}, '{JsonUtil.SafeJson(_fileName)}',  true);";
        ExecJS(build);
    }
}

public static class ImageResizerStatic {
    /// <summary>
    /// Any exception while reading, decoding, resizing or writing is logged and turned into false,
    /// in which case the output file may not have been written.
    /// </summary>
    public static bool ShrinkImage(string inFilePath, string outFilePath, float maxWidthHeight) {
        try {
            var orient = GetOrentation(inFilePath);
            var resData = ResizeImage( File.ReadAllBytes(inFilePath), maxWidthHeight,  maxWidthHeight,  orient);
            File.WriteAllBytes(outFilePath, resData);
            return true;
        }
        catch (Exception ex) {
            AbConsole.Log("MEDIA", ex.Message);
            return false;
        }
    }
    
    /// <summary>
    /// Scales the longer side to its bound and the other side by the same ratio. For example,
    /// 4000x3000 with a bound of 1024 gives a ratio of 3.90625 and an output of 1024x768, while
    /// 3000x4000 gives 768x1024. A square image takes the width branch. Images smaller than the
    /// bound are scaled up because the ratio falls below 1.
    /// </summary>
    public static byte[] ResizeImage(byte[] imageData, float width, float height, int roateDeg)
    {
        Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
        var originalImage = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
        float newWidth = 0;
        float newHeight = 0;

        int orgHeight = originalImage.Height;
        int orgWidth = originalImage.Width;
        if (orgHeight > orgWidth) {
            newHeight = height;
            float ratio = orgHeight / height;
            newWidth = orgWidth / ratio;
        } else {
            newWidth = width;
            float ratio = orgWidth / width;
            newHeight = orgHeight / ratio;
        }

        // The float sizes are truncated to whole pixels.
        var resizedImage = Android.Graphics.Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int) newHeight, true);
        // The original bitmap's pixels are released once the scaled copy exists.
        originalImage.Recycle();
        if (roateDeg != 0) {
            Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
            // Rotation is applied after resizing, so a 90 degree turn swaps the output dimensions,
            // for example from 1024x768 to 768x1024.
            matrix.PreRotate(roateDeg);
            var rotatedImage = Android.Graphics.Bitmap.CreateBitmap(resizedImage, 0, 0, resizedImage.Width, resizedImage.Height, matrix, false);
            resizedImage.Recycle();
            resizedImage = rotatedImage;
            matrix.Dispose();
            matrix = null;
        }
        using (var ms = new MemoryStream())
        {
            // Compresses to JPEG at quality 100, and the bitmap is recycled only after its bytes
            // are in the stream.
            resizedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
            resizedImage.Recycle();
            return ms.ToArray();
        }
            
    }

    /// <summary>
    /// Maps the EXIF orientation tag to degrees: 3 and 4 give 180, 5 and 6 give 90, and 7 and 8
    /// give -90. A missing tag, any other value, or an exception gives 0, which skips rotation.
    /// </summary>
    public static int GetOrentation(string fileName) {
        int res = 0;
        try {
            String orientString = "0";
            Android.Media.ExifInterface exif = new Android.Media.ExifInterface(fileName);
            if (exif != null)
            {
                orientString = exif.GetAttribute(Android.Media.ExifInterface.TagOrientation);
                if (orientString == null) {
                    orientString = "0";
                }
            }
            switch (orientString) {
                case "3":
                case "4":
                res = 180;
                break;
                case "5":
                case "6":
                res = 90;
                break;
                case "7":
                case "8":
                res = -90;
                break;
            }
        } 
        catch (Exception ex) {
            AbConsole.Log(ex.Message);
        }

        return res;
    }
}
