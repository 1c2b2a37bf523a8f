using Android.Provider;
using Android.Media;
using System.IO;
using Android.Net;
using Android.Database;
using Java.IO;
using AttendMobile.Models;
using File = Java.IO.File;

namespace AttendMobile
{
	/// <summary>
	/// Android side of media handling: compresses video and images before upload.
	/// </summary>
	public class MediaService
    {
        public string TestMediaService(string input)
        {
            string r = "Android: " + input;
            return r;
        }

     //   method only called on android
        public async Task<CompressResults> ShrinkToMp4Async(string fileNameAndPath, string downloadFilePath, Action<double> videoProgress)
        {
            try
            {
                var transcoder = new PlatformUtils.VideoTranscoder();
                 // The whole transcoded video is held in memory before it is written out.
                 var stream = await transcoder.TranscodeVideoAsync(fileNameAndPath, videoProgress);
                 using (var fileStream = new FileStream(downloadFilePath, FileMode.Create))
                 {
                     // Synchronous copy; for large videos it blocks the calling thread.
                     stream.CopyTo(fileStream);
                     stream.Close();
                 }
                 
                 return new CompressResults() { success = true };
             } catch (Exception e)
             {
                return new CompressResults() { success = false, errorMessage = e.Message };
            }
         }
         
		//   method only called on android
		public async Task<bool> ShrinkImageJpgAsync(string fileNameAndPath, string outFileNameAndPath)
        {
            // 600f is passed as the size limit to the shared resizer.
            return ImageResizerStatic.ShrinkImage(fileNameAndPath, outFileNameAndPath, 600f);
        }
	}
}
