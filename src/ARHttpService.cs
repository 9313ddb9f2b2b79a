/*
 * Generic HTTP helper that exchanges JSON with a server through one shared HttpClient. GetData and
 * SaveData unwrap the server's Result envelope. They turn any failure, whether an exception or a
 * non-success status, into default(T) or null, so callers must check for that. DownloadFileFromUrl
 * uses its own short-lived client, streams the file to the IFileHelper service and retries when an
 * attempt fails.
 */
using Newtonsoft.Json;
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using SolvoRix.Utils;
using System.IO;

namespace SolvoRix
{
    public class ARHttpService<T>
    {
        HttpClient client;

        public object File
        {
            get;
            private set;
        }

        public ARHttpService()
        {
            client = new HttpClient();
            // A response over 256000 bytes makes the read throw, and GetData and SaveData catch
            // that and return default or null.
            client.MaxResponseContentBufferSize = 256000;
        }

        public async Task<T> GetData(string url)
        {
            string message = "";
            // Formatting with an empty string fills a {0} placeholder in the url, if there is one,
            // with nothing.
            var uri = new Uri(string.Format(url, string.Empty));
            try
            {
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // The body is expected as {"result": ...}, and only the inner value is
                    // returned.
                    var result = JsonConvert.DeserializeObject<Result<T>>(content);
                    return result.GetResult;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return default(T);
        }

        public async Task<Answer> SaveData(string url, T item, bool isNewItem = false)
        {
            Uri uri = new Uri(string.Format(url));
            var message = "";
            try
            {
                var json = JsonConvert.SerializeObject(item);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                // New items are POSTed and existing ones are PUT, both to the same url.
                if (isNewItem)
                {
                    response = await client.PostAsync(uri, content);
                }
                else
                {
                    response = await client.PutAsync(uri, content);
                }

                if (response.IsSuccessStatusCode)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<Result<Answer>>(jsonResult);
                    return result.GetResult;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return null;
        }

        public async Task<String> DownloadFileFromUrl(String url, string folder, int retry = 0)
        {
            try
            {
                var uri = new Uri(url);

                var filename = Path.GetFileName(uri.AbsolutePath);
                if (filename != null)
                {
                    if (retry <= 2)
                    {
                        // This separate client means the 256000-byte limit does not apply to
                        // downloads.
                        using (var client = new HttpClient())
                        {
                            // EnsureSuccessStatusCode throws on a non-2xx status, so bad responses
                            // also go through the catch and retry. The stream is disposed once
                            // SavePhoto returns.
                            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                            using (var stream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                                return DependencyService.Get<IFileHelper>().SavePhoto(filename, stream, folder);
                        }
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                    return "";
            }
            catch
            {
                // Attempts run with retry 0, 1 and 2, and a failure on attempt 2 returns ""
                // instead of recursing. A URL that always fails is therefore tried three times.
                if (retry < 2)
                {
                    return await DownloadFileFromUrl(url, folder, retry + 1);
                }
                else
                {
                    return "";
                }
            }
        }

    }
}
