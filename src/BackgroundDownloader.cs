/*
 * Downloads missing course content: it makes sure the course folder exists, fetches the "shared"
 * package if its folder is absent, then fetches each lesson whose folder is absent. Each download
 * is awaited before the next one starts. Every package is a zip taken from the server's /mzip/
 * path and saved in an AssZip cache folder under app data. It is then extracted into the course
 * folder, overwriting existing files, and the zip is deleted.
 */
using AttendMobile.Models;

namespace AttendMobile;

static public class BackgroundDownloader
{

   static public async Task DownloadAllContentInBackgroundAsync() {
    //Get lessons - ensure folders exist
    string courseFolder = AppState.CourseFolder;
    if (!Directory.Exists(courseFolder)) {
      Directory.CreateDirectory(courseFolder);
    }
    if (!FileUtils.contentFolderExists("shared")) {
      await DownloadMobileContent("shared");
    }
    // Missing lessons are collected first and downloaded in a second loop, so the whole lesson
    // list is checked before any download starts.
    List<Lesson> downloadLessons = new List<Lesson>();
    List<Lesson> lessons = await App.Repo.LessonsGet();
    foreach (Lesson l in lessons) {
            if (!FileUtils.contentFolderExists(l.folder)) {
        downloadLessons.Add(l);
      }
    }
    foreach (Lesson dl in downloadLessons) {
      await DownloadMobileContent(dl.folder);
    }
  }



  //Downloads the specified content zip and extracts to mobileContent folder
  static private async Task<int> DownloadMobileContent(string targetFolder)
  {
    AbConsole.Log("BGDownloader", "   -----  DownloadMobileContent(  " + targetFolder + "  ) ------");
    string zipFileName = targetFolder + ".zip";
    //Override FileExists because files should be deleted on app start
    string cachedirectory = Path.Combine(FileSystem.Current.AppDataDirectory, "AssZip");
    if (!Directory.Exists(cachedirectory))
    {
      Directory.CreateDirectory(cachedirectory);
    }
    string fullFilePath = Path.Combine(cachedirectory, zipFileName);
    // A zip left over from an earlier run under the same name is removed before the new download.
    if (File.Exists(fullFilePath))
    {
      File.Delete(fullFilePath);
    }
    string downloadUrl = App.WebService.ServerUrl + "/mzip/" + zipFileName;

    using HttpClient client = new HttpClient();
    // The whole zip is held in memory before it is written. An HTTP error status throws here and
    // reaches the caller, so nothing is extracted for that package.
    byte[] fileBytes = await client.GetByteArrayAsync(downloadUrl);
    File.WriteAllBytes(fullFilePath, fileBytes);

    ExtractZip(zipFileName, targetFolder);

    return 1;
  }

  static private int ExtractZip(string zipFileName, string targetFolder)
  {
    string localZipPath = Path.Combine(Path.Combine(FileSystem.Current.AppDataDirectory, "AssZip"), zipFileName);
    string localExtractPath = AppState.CourseFolder;
    // Existing files in the course folder are overwritten. The zip is then deleted, so no zip is
    // left in the cache after a successful run.
    System.IO.Compression.ZipFile.ExtractToDirectory(localZipPath, localExtractPath, true);
    File.Delete(localZipPath);
    return 1;
  }
}
