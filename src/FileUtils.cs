/*
 * Manages course content folders under AppState.CourseFolder by wiping all of them, deleting one
 * or checking for one, and offers small helpers that classify media files by extension and convert
 * byte counts into larger units.
 */
using System;
using System.IO;

namespace AttendMobile
{
    public static class FileUtils
    {
        public static int MediaTypeForFile(string fileName)
        {
            // The extension check ignores case, so "clip.MP4" gives 2, while "a.jpg" or a name
            // with no extension gives 1.
            string extension = Path.GetExtension(fileName);
            if(extension.ToLower() == ".mp4")
            {
                return 2;
            } else
            {
                return 1;
            }
        }

        public static void delteAllContent()
        {
            // Checking first avoids the exception Directory.Delete raises for a missing path, and
            // true removes all files and subfolders.
            if (Directory.Exists(AppState.CourseFolder))
            {
                    Directory.Delete(AppState.CourseFolder, true);
            }
        }

        public static void deleteContentDirectory(string courseFolder)
        {
            // The argument is a folder name resolved relative to the course root.
            string searchPath = Path.Combine(AppState.CourseFolder, courseFolder);
            if (Directory.Exists(searchPath))
            {
                Directory.Delete(searchPath, true);
            }
        }

        public static bool contentFolderExists(string courseFolder)
        {
            bool exists = false;

            string folderPath = AppState.CourseFolder;
            // Creates the root as a side effect and returns false, since a newly made root cannot
            // hold the course folder.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
                return false;
            }

            string searchPath = Path.Combine(folderPath, courseFolder);

            if (Directory.Exists(searchPath))
            {
                exists = true;
            }

            return exists;
        }

        public static double ConvertSize(double bytes, string type)
        {
            try
            {
                switch (type)
                {
                    case "BY":
                        return (bytes);
                    case "KB":
                        return (bytes / 1024);
                    case "MB":
                        // Divides by 1024 squared, so 2,097,152 bytes gives 2 MB; unknown codes
                        // fall to the default and return bytes unchanged.
                        return (bytes / CalculateSquare(1024));
                    case "GB":
                        return (bytes / CalculateCube(1024));
                    default:
                        return (bytes);
                }
            }
            catch (Exception ex)
            {
                AbConsole.Log(ex.Message);
                return (0);
            }
        }

        public static double CalculateSquare(int number)
        {
            return Math.Pow(number, 2);
        }

        public static double CalculateCube(int number)
        {
            return Math.Pow(number, 3);
        }
    }
}
