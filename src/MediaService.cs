/*
 * Android media helpers. Video compression goes through VideoTranscoder into an in-memory MP4
 * stream, which is then written to the requested output path. JPEG shrinking is handed to a static
 * resizer along with a maximum-dimension constant. Video failures come back as a CompressResults
 * that carries the exception message and are not rethrown.
 */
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
	public class MediaService
    {
        public string TestMediaService(string input)
        {
            return "Android: " + input;
        }

     //   method only called on android
        public async Task<CompressResults> ShrinkToMp4Async(string fileNameAndPath, string outFileNameAndPath, Action<double> videoProgress)
        {
            try
            {
                var transcoder = new PlatformUtils.VideoTranscoder();
                 var stream = await transcoder.TranscodeVideoAsync(fileNameAndPath, videoProgress);
                 // FileMode.Create overwrites any file that already exists at the output path.
                 using (var fileStream = new FileStream(outFileNameAndPath, FileMode.Create))
                 {
                     // The transcoder rewinds its stream before returning it, so CopyTo writes the
                     // whole MP4.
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
            // There is no await here, so the resize runs on the caller's thread before the task
            // completes, and its exceptions are not caught.
            return ImageResizerStatic.ShrinkImage(fileNameAndPath, outFileNameAndPath, Constants.PHOTO_MAX_DIM);
        }
	}
}
