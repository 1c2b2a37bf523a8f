using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AttendMobile.Models;


namespace AttendMobile
{

    /// <summary>
    /// Posts media files as multipart form data and reports progress while the body is written.
    /// </summary>
    public static class UploadHelper
    {
        /// <summary>
        /// Called with bytes sent so far and the total for every chunk; must be set before an
        /// upload starts, as it is invoked without a null check.
        /// </summary>
        public static Action<long, long> uploadProgress;
        public static async Task<UploadMediaFileResponse> UploadMediaFile2(string fileNameAndPath, string fileNameOnly)
        {
            using (var client = new HttpClient())
            {
                using (var multiForm = new MultipartFormDataContent())
                {
                    // Timeout has to be set before the client sends its first request.
                    client.Timeout = TimeSpan.FromMinutes(5);
                    var fileStream = File.OpenRead(fileNameAndPath);

                    var fileContent = new ProgressableStreamContent(
                        new StreamContent(fileStream),
                        (sent, total) =>
                        {

                            uploadProgress.Invoke(sent, total);
                            // will be called as the request progresses
                        });

                    multiForm.Add(fileContent, name: "file", fileName: fileNameOnly);
                    var userId = AppState.UserId;
                    // Route is UploadMediaFile/{user id}/{device id}, appended to the service base
                    // URL.
                    string actionString = $"UploadMediaFile/{userId}/{AppState.AppDeviceId.ToString()}";
                    var response = await client.PostAsync(App.WebService.ApiUrl + actionString, multiForm);

                    Console.WriteLine(response.StatusCode);

                    // Only 200 counts as success; any other status, including other 2xx codes, is
                    // reported as a failure.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var respons = await response.Content.ReadAsStringAsync();

                        return new UploadMediaFileResponse() { success = true, errorMessage = "" };
                    }
                    else
                    {
                        return new UploadMediaFileResponse() { success = false, errorMessage = "Something went wrong." };
                    }
                }
            }
        }

        // A simple extension of StreamContent which allows us to hook into the 
        // stream reading so we can ascertain the upload progress of a file.
        internal class ProgressableStreamContent : HttpContent
        {
            /// <summary>
            /// 5 × 4096 = 20,480 bytes per read, which is also the step between progress reports.
            /// </summary>
            private const int defaultBufferSize = 5 * 4096;

            private HttpContent content;
            private int bufferSize;

            // A delegate is used to represent the method to be called every time we have an update to the progress.
            private Action<long, long> progress;

	
            public ProgressableStreamContent(HttpContent content, Action<long, long> progress) : this(content, defaultBufferSize, progress)
            {

            }

            // Useful constructor used for specifying the upload progress method and the file to upload.
            public ProgressableStreamContent(HttpContent content, int bufferSize, Action<long, long> progress)
            {
                // Null content and non-positive buffer sizes are rejected here rather than failing
                // mid-upload.
                if (content == null)
                {
                    throw new ArgumentNullException("content");
                }
                if (bufferSize <= 0)
                {
                    throw new ArgumentOutOfRangeException("bufferSize");
                }
                this.content = content;
                this.bufferSize = bufferSize;

                this.progress = progress;

                // copy the headers from the original content
                foreach (var h in content.Headers)
                {
                    this.Headers.Add(h.Key, h.Value);
                }
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                // Put the current content object into a separate task 
                return Task.Run(async () =>
                {
                    // create a buffer for the stream.
                    byte[] buffer = new byte[bufferSize];
                    // Stays 0 when the inner content declares no length, so progress then reports
                    // a total of 0.
                    long size;
                    // Try and work out the size of the content.
                    TryComputeLength(out size);

                    // setup the counter
                    int uploaded = 0;

                    using (var sinput = await content.ReadAsStreamAsync())
                    {
                        while (true)
                        {
                            // read the stream from the content read stage
                            var length = sinput.Read(buffer, 0, buffer.Length);
                            // A read of zero bytes marks the end of the source stream.
                            if (length <= 0) break;
                            //updates the progress stream.
                            uploaded += length;

                            // Progress is reported before each chunk is written, so the last
                            // report shows the full size before the final write completes.
                            progress?.Invoke(uploaded, size);

                            stream.Write(buffer, 0, length);
                            // write the stream to the serialised stream for upload to the webapi
                            stream.Flush();
                        }
                    }
                    stream.Flush();
                });
            }
            // gets the length and applies it to the header object
            protected override bool TryComputeLength(out long length)
            {
                // Always claims a known length, falling back to 0.
                length = content.Headers.ContentLength.GetValueOrDefault();
                return true;
            }
            // dispose of the current stream being uploaded from the requesting client.
            protected override void Dispose(bool disposing)
            {
                // Disposing the wrapper disposes the inner content and, through it, the file
                // stream.
                if (disposing)
                {
                    content.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
