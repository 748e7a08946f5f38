using System;
using System.Linq;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// The weather of a daily report's day looked up by town.
    /// </summary>
    public class WeatherTests
    {
        [Fact]
        public void LookupFillsTheWeatherOfTheReportsDayAndReportsUnknownTowns()
        {
            using var session = new Session();
            session.Download();
            session.Tap("Daily reports");
            session.WaitForPage<DailyReportsView>();
            var report = session.Data.DailyReports.Single(x => x.Day == DateTime.Today.AddDays(-3));
            session.Select(report);
            session.Tap("Edit");
            session.WaitForPage<DailyReportView>();
            session.Tap("Look up weather");
            session.WaitForPage<WeatherLookupView>();

            session.Type(0, "Atlantis");
            session.Tap("Start search");
            session.Answer("No matching location found.", false);

            session.Type(0, "ber");
            session.Tap("Start search");
            var lookup = session.ViewModel<WeatherLookupViewModel>();
            session.WaitUntil(() => lookup.LookupTowns.Count == 2, "Berlin and Bern were not found");
            // Bern has no weather for that day: the message is shown, the dialog stays open and the
            // report keeps its weather.
            session.Select(lookup.LookupTowns.First(x => x.Name.StartsWith("Bern,")));
            session.Tap("OK");
            session.Answer("No weather data found for this date.", true);
            Assert.IsType<WeatherLookupView>(session.Page);
            Assert.Equal("Light rain", report.Weather);

            session.Select(lookup.LookupTowns.First(x => x.Name.StartsWith("Berlin")));
            session.Tap("OK");
            session.WaitForPage<DailyReportView>();

            // Berlin three days back: overcast, 7.5 to 12.5 °C, 1.2 mm, 17.3 km/h.
            Assert.Equal("Overcast", report.Weather);
            Assert.Equal(new int?[] { 8, 12, 1, 17 }, new[] { report.TemperatureMin, report.TemperatureMax, report.Precipitation, report.WindSpeed });
        }
    }
}
