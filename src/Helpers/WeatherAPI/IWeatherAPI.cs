using System;
using System.Collections.Generic;

namespace CMSMobile.Helpers.WeatherAPI
{
    /// <summary>
    /// A weather service: finds towns by name and gives a town's weather on a day.
    /// </summary>
    public interface IWeatherAPI
    {
        /// <summary>
        /// Gives a WeatherLookupResult with the matching towns, or a failed WeatherResult.
        /// </summary>
        WeatherResult LookupLocation(string location);

        /// <summary>
        /// Gives a WeatherDataResult with the town's weather on the day, or a failed WeatherResult.
        /// </summary>
        WeatherResult GetWeatherData(string location, DateTime day);
    }

    /// <summary>
    /// Outcome of a call; Message holds the service's or the connection's error when it failed.
    /// </summary>
    public class WeatherResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }

    public class WeatherLookupResult : WeatherResult
    {
        public List<WeatherLookupItem> List { get; set; }
    }

    public class WeatherDataResult : WeatherResult
    {
        public WeatherData Data { get; set; }
    }

    /// <summary>
    /// A town found by the search; its Name names it to the service.
    /// </summary>
    public class WeatherLookupItem
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A day's weather: temperatures in °C, precipitation in mm, wind in km/h.
    /// </summary>
    public class WeatherData
    {
        public string Conditions { get; set; }

        public double? MinTemp { get; set; }

        public double? MaxTemp { get; set; }

        public double? Precipitation { get; set; }

        public double? WindSpeed { get; set; }
    }
}
