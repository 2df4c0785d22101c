using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Graph;
using Newtonsoft.Json;

namespace Jalveren.OldCode
{
    /// <summary>
    /// Sends a stream to a OneDrive upload session: PUTs of consecutive byte ranges to
    /// UploadSession.UploadUrl. The URL is pre-authenticated, so no Authorization header is sent.
    /// The last range's response is the created DriveItem.
    /// </summary>
    public class ChunkedUploadProvider
    {
        // Graph wants every range but the last to be a multiple of 320 KiB.
        private const int ChunkSize = 10 * 320 * 1024;
        private static readonly HttpClient UploadClient = new HttpClient();

        private readonly UploadSession session;
        private readonly GraphServiceClient client;
        private readonly Stream uploadStream;

        public ChunkedUploadProvider(UploadSession session, GraphServiceClient client, Stream uploadStream)
        {
            this.session = session;
            this.client = client;
            this.uploadStream = uploadStream;
        }

        public async Task<DriveItem> UploadAsync()
        {
            if (session == null || string.IsNullOrEmpty(session.UploadUrl))
                throw new InvalidOperationException("No upload session URL.");

            var total = uploadStream.Length - uploadStream.Position;
            if (total == 0)
                throw new InvalidOperationException("An upload session cannot carry an empty file.");

            var buffer = new byte[ChunkSize];
            long offset = 0;
            while (offset < total)
            {
                var count = (int)Math.Min(ChunkSize, total - offset);
                var read = 0;
                while (read < count)
                {
                    var n = await uploadStream.ReadAsync(buffer, read, count - read);
                    if (n == 0) throw new EndOfStreamException();
                    read += n;
                }

                var content = new ByteArrayContent(buffer, 0, count);
                content.Headers.ContentLength = count;
                content.Headers.ContentRange = new ContentRangeHeaderValue(offset, offset + count - 1, total);

                using (var response = await UploadClient.PutAsync(session.UploadUrl, content))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"Upload of bytes {offset}-{offset + count - 1}/{total} failed: {(int)response.StatusCode} {body}", null, response.StatusCode);

                    offset += count;
                    // 202 Accepted: more ranges expected. 200/201: the upload is complete.
                    if (offset >= total || response.StatusCode != HttpStatusCode.Accepted)
                        return JsonConvert.DeserializeObject<DriveItem>(body);
                }
            }
            return new DriveItem();
        }
    }
}
