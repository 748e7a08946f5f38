using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// Talks to the company's CMS web API at {WebServiceUri}:{WebServicePort}/api/{controller}/{action}/{id}.
    /// Every request carries the user's name and password (basic authorization), the mobile ID
    /// and the current project ID from the settings; items go out and come back as JSON.
    /// </summary>
    public class CMSWebAPIProvider
    {
        private const string MobileIDHeader = "MobileID";
        private const string ProjectIDHeader = "ProjectID";

        /// <summary>
        /// Address of an action; the IDs follow as path segments, e.g. api/drawings/drawings/3.
        /// </summary>
        public Uri GetURL(string controller, string action, params int[] ids)
        {
            return BuildURL(new[] { controller, action }.Concat(ids.Select(x => x.ToString())), null);
        }

        /// <summary>
        /// Address of a file action: the file's GUID as the last path segment and the parameters
        /// as the query, e.g. api/Photos/DownloadPhoto/{guid}?size=small.
        /// </summary>
        public Uri GetFileURL(string controller, string action, Guid id, Tuple<string, string>[] parameters)
        {
            string query = string.Join("&", parameters.Select(x => Uri.EscapeDataString(x.Item1) + "=" + Uri.EscapeDataString(x.Item2 ?? "")));
            return BuildURL(new[] { controller, action, id.ToString() }, query);
        }

        public void SetHeader(HttpWebRequest request)
        {
            request.Headers[HttpRequestHeader.Authorization] = GetAuthorization();
            request.Headers[MobileIDHeader] = Globals.Instance.Settings.MobileID ?? "";
            request.Headers[ProjectIDHeader] = Globals.Instance.Settings.CurrentProjectID?.ToString() ?? "";
        }

        public void SetHeader(WebClient webClient)
        {
            webClient.Headers[HttpRequestHeader.Authorization] = GetAuthorization();
            webClient.Headers[MobileIDHeader] = Globals.Instance.Settings.MobileID ?? "";
            webClient.Headers[ProjectIDHeader] = Globals.Instance.Settings.CurrentProjectID?.ToString() ?? "";
        }

        /// <summary>
        /// Reads the action's JSON answer as T. A failed request throws (WebException with the
        /// server's status, or the connection error), so the caller can report it.
        /// </summary>
        public T DownloadData<T>(string controller, string action, params int[] ids)
        {
            HttpWebRequest request = CreateRequest(GetURL(controller, action, ids), "GET");
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                return JsonHelper.JsonDeserialize<T>(responseStream);
            }
        }

        /// <summary>
        /// Posts a new item; the server answers 201 with the item under its new ID.
        /// </summary>
        public HttpWebResponse CreateData(string controller, string action, object item)
        {
            return Send(CreateRequest(GetURL(controller, action), "POST"), item);
        }

        /// <summary>
        /// Puts the changed item under its ID; the server answers 204.
        /// </summary>
        public HttpWebResponse UpdateData(string controller, string action, object item, int id)
        {
            return Send(CreateRequest(GetURL(controller, action, id), "PUT"), item);
        }

        /// <summary>
        /// Deletes the item by its ID alone (no body is sent); the server answers 202.
        /// </summary>
        public HttpWebResponse DeleteData(string controller, string action, object item, int id)
        {
            return Send(CreateRequest(GetURL(controller, action, id), "DELETE"), null);
        }

        private HttpWebRequest CreateRequest(Uri uri, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Accept = "application/json";
            SetHeader(request);
            return request;
        }

        /// <summary>
        /// Sends the item as JSON (none when null) and returns the response, also when the server
        /// answered with an error status, so its status can be reported. Only a request that got
        /// no answer at all throws.
        /// </summary>
        private static HttpWebResponse Send(HttpWebRequest request, object item)
        {
            if (item != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(item));
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                return response;
            }
        }

        private static string GetAuthorization()
        {
            Settings settings = Globals.Instance.Settings;
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((settings.UserName ?? "") + ":" + (settings.Password ?? "")));
        }

        /// <summary>
        /// Puts the escaped segments under api/ of the settings' address, e.g. "cms.example.com"
        /// and port 8080 give http://cms.example.com:8080/api/general/projects.
        /// </summary>
        private static Uri BuildURL(IEnumerable<string> segments, string query)
        {
            Settings settings = Globals.Instance.Settings;
            if (string.IsNullOrWhiteSpace(settings.WebServiceUri))
            {
                throw new InvalidOperationException("No web service address is set.");
            }

            UriBuilder builder = new UriBuilder(settings.WebServiceUri.Trim());
            if (settings.WebServicePort > 0)
            {
                builder.Port = settings.WebServicePort;
            }
            builder.Path = builder.Path.TrimEnd('/') + "/api/" + string.Join("/", segments.Select(Uri.EscapeDataString));
            builder.Query = query ?? "";
            return builder.Uri;
        }
    }
}
