/*
 * Streams the body of an HTTP GET response into a local file in chunks and returns a DownloadRes
 * with byte counts and a success flag. Only the headers are awaited before reading, so the body is
 * never buffered whole in memory. An optional progress reporter gets a DownloadBytesProgress every
 * 100 reads and once more at end of stream. A non-success status code or a network failure
 * surfaces as an exception, not as success set to false.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace AttendMobile.Downloader
{
    public static class DownloadHelper
    {
        public static readonly int BufferSize = 4096;

        public static async Task<DownloadRes> Download(string downloadUrl, string destinationFilePath, IProgress<DownloadBytesProgress> progessReporter)
        {
            var res = new DownloadRes { receivedBytes = 0, success = false };

            // The one-day timeout keeps long downloads from hitting HttpClient's default
            // 100-second limit.
            using var httpClient = new HttpClient { Timeout = System.TimeSpan.FromDays(1) };

            // ResponseHeadersRead returns as soon as the headers arrive, letting the loop below
            // read the body as a stream.
            using (var response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();

                // This is null when the server sends no Content-Length header; the bytes read so
                // far stand in for the total then.
                var totalBytes = response.Content.Headers.ContentLength;

                using (var contentStream = await response.Content.ReadAsStreamAsync())
                {

                    long totalBytesRead = 0;
                    long readCount = 0;
                    var buffer = new byte[8192];
                    bool isMoreToRead = true;

                    // FileMode.Create overwrites any existing file at the path; the final argument
                    // turns on asynchronous I/O.
                    using (var fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                    {
                        do
                        {
                            var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                            // A zero-byte read marks end of stream: the final report is sent and
                            // continue falls through to the loop test, which is now false.
                            if (bytesRead == 0)
                            {
                                isMoreToRead = false;
                                if (progessReporter != null)
                                {
                                    progessReporter.Report(new DownloadBytesProgress(downloadUrl, (int)totalBytesRead, (int)(totalBytes ?? totalBytesRead)));
                                }
                                continue;
                            }

                            await fileStream.WriteAsync(buffer, 0, bytesRead);

                            totalBytesRead += bytesRead;
                            readCount++;

                            // With the 8192-byte buffer, a report comes after at most 100 × 8192 =
                            // 819,200 bytes, because reads may return less than a full buffer.
                            if (readCount % 100 == 0)
                            {
                                if (progessReporter != null)
                                {
                                    progessReporter.Report(new DownloadBytesProgress(downloadUrl, (int)totalBytesRead, (int)(totalBytes ?? totalBytesRead)));
                                }
                            }
                        }
                        while (isMoreToRead);
                    }

                    res.totalBytes = (int)(totalBytes ?? totalBytesRead);
                    res.receivedBytes = (int)totalBytesRead;
                    res.success = true;
                    return res;
                }
            }
        }
    }
}
