/*
 * Lets the user search for a place, pick one of the matches and fetch that place's weather for a
 * fixed day, then hands the figures back to whoever opened the dialog. Typing into LookupTown
 * enables StartLookupCommand, which asks the API for matching places and fills LookupTowns;
 * choosing one sets SelectedTown, which enables OKCommand. OK calls LoadData with the selected
 * name and Day, copies the results into the read-only properties, raises OKSelected and closes the
 * modal page. If loading fails, the dialog stays open; Cancel closes it without raising the event.
 */
using System;
using System.Collections.Generic;
using CMSMobile.Helpers.Tools;
using CMSMobile.Helpers.WeatherAPI;
using CMSMobile.Helpers.WeatherAPI.APIXU;
using Xamarin.Forms;

namespace CMSMobile
{
    public class WeatherLookupViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>Gets the day for with the weather conditions will be fetched.</summary>
        public DateTime Day { get; }

        private string lookupTown;
        public string LookupTown
        {
            get => lookupTown;
            set
            {
                if (lookupTown != value)
                {
                    lookupTown = value;
                    OnPropertyChanged();
                    // Re-evaluates whether a lookup can start, since that depends on the text not
                    // being null, empty or whitespace.
                    StartLookupCommand.ChangeCanExecute();
                }
            }
        }

        private WeatherLookupItem selectedTown;

        public WeatherLookupItem SelectedTown
        {
            get => selectedTown;
            set
            {
                if (selectedTown != value)
                {
                    selectedTown = value;
                    OnPropertyChanged();
                    // OK stays disabled until a town is picked, and clearing the selection
                    // disables it again.
                    OKCommand.ChangeCanExecute();
                }
            }
        }

        private List<WeatherLookupItem> lookupTowns;
        public List<WeatherLookupItem> LookupTowns
        {
            get
            {
                // Creates an empty list on first read so bindings never see null before the first
                // lookup has run.
                if (lookupTowns == null)
                    lookupTowns = new List<WeatherLookupItem>();

                return lookupTowns;
            }
            set
            {
                if (lookupTowns != value)
                {
                    lookupTowns = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>Gets the current weather conditions</summary>
        public string LookupConditions { get; private set; }

        /// <summary>Gets the day's minimum temperature</summary>
        public double? TemperatureMin { get; private set; }
        /// <summary>Gets the day's maximum temperature</summary>
        public double? TemperatureMax { get; private set; }
        /// <summary>Gets the day's precipitation</summary>
        public double? Precipitation { get; private set; }
        /// <summary>Gets the day's wind speed</summary>
        public double? WindSpeed { get; private set; }
        #endregion

        /// <summary>
        /// Created in the constructor; both the place search and the weather download go through
        /// this one instance.
        /// </summary>
        private readonly IWeatherAPI api;

        public WeatherLookupViewModel(DateTime date)
        {
            api = new APIXUWeatherAPI();
            Day = date;

            // The commands are built here, and the LookupTown and SelectedTown setters call
            // ChangeCanExecute on them.
            OKCommand = new Command(() => OKExecute(), () => OKCanExecute);
            CancelCommand = new Command(() => CancelExecute());
            StartLookupCommand = new Command(() => StartLookupExecute(), () => StartLookupCanExecute);
            OpenWebsiteCommand = new Command(() => OpenWebsiteCommandExecute());
        }

        #region OK command
        /// <summary>Gets a reference to the OK command</summary>
        public Command OKCommand { get; }
        private void OKExecute()
        {
            // The result properties are filled by LoadData before OKSelected fires, because
            // subscribers read them inside their handler.
            if (LoadData())
            {
                OKSelected?.Invoke(this, EventArgs.Empty);
                Navigation.PopModal();
            }
        }
        private bool OKCanExecute => SelectedTown != null;

        #endregion

        #region Cancel command
        /// <summary>Gets a reference to the cancel command</summary>
        public Command CancelCommand { get; }
        private void CancelExecute()
        {
            Navigation.PopModal();
        }
        #endregion

        #region Start lookup
        /// <summary>Gets a reference to the start lookup command</summary>
        public Command StartLookupCommand { get; }
        private void StartLookupExecute()
        {
            try
            {
                UpdateLookupTowns(LookupTown);
            }
            catch (Exception ex)
            {
                // A failing search is reported as a message instead of propagating, and the
                // previous list stays in place.
                this.DisplayError(ex.Message);
            }
        }
        private bool StartLookupCanExecute => !string.IsNullOrWhiteSpace(LookupTown);
        #endregion

        #region Open API website
        /// <summary>Gets a reference to the open website command</summary>
        public Command OpenWebsiteCommand { get; }
        private void OpenWebsiteCommandExecute()
        {
            Globals.Instance.Tools.ShowWebsite("https://www.apixu.com");
        }
        #endregion
        /// <summary>Raised after the OK button has been pressed</summary>
        public event EventHandler OKSelected;

        /// <summary>
        /// Only a successful result of the lookup-result type replaces the list. Any other outcome,
        /// including success with another result type, shows result.Message and changes nothing.
        /// </summary>
        private void UpdateLookupTowns(string location)
        {
            var result = api.LookupLocation(location);

            if (result.Success)
                if (result is WeatherLookupResult lookupResult)
                {
                    LookupTowns = lookupResult.List;
                    // Clearing the selection disables OK until a town is chosen from the new list.
                    SelectedTown = null;
                    // The setter raises no notification when the API returns the same list
                    // instance, so this call makes the view refresh in that case too.
                    OnPropertyChanged(nameof(LookupTowns));
                    return;
                }

            this.DisplayError(result.Message);
        }
        /// <summary>
        /// Loads the weather data of the selected town for the day.
        /// </summary>
        private bool LoadData()
        {
            try
            {
                // OK is enabled only while a town is selected, so SelectedTown is normally set
                // when this runs.
                var result = api.GetWeatherData(SelectedTown.Name, Day);
                if (result.Success)
                    if (result is WeatherDataResult dataResult)
                    {
                        var data = dataResult.Data;
                        // When the data is null, the method still reports success, and the result
                        // properties keep their earlier values, which are null before any load.
                        if (data != null)
                        {
                            Precipitation = data.Precipitation;
                            TemperatureMin = data.MinTemp;
                            TemperatureMax = data.MaxTemp;
                            WindSpeed = data.WindSpeed;
                            LookupConditions = data.Conditions;
                        }
                        
                        return true;
                    }

                // An unsuccessful result shows its message and returns false, so the dialog stays
                // open and the report keeps its values.
                this.DisplayError(result.Message);
                return false;
            }
            catch (Exception ex)
            {
                this.DisplayError(ex.Message);
                return false;
            }
        }
    }
}
