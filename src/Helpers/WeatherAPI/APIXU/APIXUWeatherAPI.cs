using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CMSMobile.Helpers.WeatherAPI.APIXU
{
    /// <summary>
    /// The APIXU weather service at Settings.WeatherServiceUri: search.json?q=town finds towns,
    /// history.json?q=town&amp;dt=yyyy-MM-dd gives a day's weather. A failed call answers
    /// {"error":{"code":..,"message":".."}}, whose message is handed on.
    /// </summary>
    public class APIXUWeatherAPI : IWeatherAPI
    {
        public WeatherResult LookupLocation(string location)
        {
            return Call("search.json?q=" + Uri.EscapeDataString(location ?? ""), json => new WeatherLookupResult
            {
                List = json.Select(x => new WeatherLookupItem { Name = (string)x["name"] }).ToList()
            });
        }

        public WeatherResult GetWeatherData(string location, DateTime day)
        {
            string query = "history.json?q=" + Uri.EscapeDataString(location ?? "") + "&dt=" + day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return Call(query, json =>
            {
                JToken dayData = json["forecast"]?["forecastday"]?.FirstOrDefault()?["day"];
                return new WeatherDataResult
                {
                    Data = dayData == null ? null : new WeatherData
                    {
                        Conditions = (string)dayData["condition"]?["text"],
                        MinTemp = (double?)dayData["mintemp_c"],
                        MaxTemp = (double?)dayData["maxtemp_c"],
                        Precipitation = (double?)dayData["totalprecip_mm"],
                        WindSpeed = (double?)dayData["maxwind_kph"]
                    }
                };
            });
        }

        /// <summary>
        /// Asks the service and reads its answer; an error answer or a failed connection gives a
        /// failed WeatherResult with the message.
        /// </summary>
        private static WeatherResult Call(string query, Func<JToken, WeatherResult> read)
        {
            try
            {
                Uri uri = new Uri(new Uri(Globals.Instance.Settings.WeatherServiceUri.TrimEnd('/') + "/"), query);
                using (WebClient webClient = new WebClient { Encoding = Encoding.UTF8 })
                {
                    WeatherResult result = read(JToken.Parse(webClient.DownloadString(uri)));
                    result.Success = true;
                    return result;
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                string message = ex.Message;
                try
                {
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        message = (string)JToken.Parse(reader.ReadToEnd())["error"]?["message"] ?? message;
                    }
                }
                catch (Exception)
                {
                    // An error answer that is not the service's JSON keeps the status text.
                }
                return new WeatherResult { Success = false, Message = message };
            }
            catch (Exception ex)
            {
                return new WeatherResult { Success = false, Message = ex.Message };
            }
        }
    }
}
