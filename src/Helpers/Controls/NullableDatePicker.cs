using System;
using Xamarin.Forms;

namespace CMSMobile.Helpers.Controls
{
    /// <summary>
    /// A DatePicker whose Date may be empty (null), e.g. a deadline not yet set. While it is
    /// empty the picker shows DefaultText instead of a date; picking a date sets it.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        /// <summary>
        /// The picked date, or null when none is set. Hides DatePicker.DateProperty, so
        /// Date="{Binding ...}" in XAML binds a DateTime? value.
        /// </summary>
        public static new readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).UpdateShownDate());

        /// <summary>
        /// Text shown while no date is set
        /// </summary>
        public static readonly BindableProperty DefaultTextProperty =
            BindableProperty.Create(nameof(DefaultText), typeof(string), typeof(NullableDatePicker), string.Empty,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).UpdateShownDate());

        /// <summary>
        /// The date format used while a date is shown, DatePicker's own format unless set
        /// </summary>
        private string dateFormat;

        /// <summary>
        /// The date the underlying DatePicker last held, to tell its changes from those of Date
        /// (both are named "Date")
        /// </summary>
        private DateTime shownDate;

        /// <summary>
        /// True while this class sets the underlying DatePicker itself
        /// </summary>
        private bool updating;

        public NullableDatePicker()
        {
            dateFormat = Format;
            shownDate = base.Date;
            UpdateShownDate();

            // Closing the picker while Date is empty takes the date it shows: picking the date
            // the picker started on changes nothing underneath and would otherwise be lost.
            Unfocused += (sender, e) =>
            {
                if (Date == null)
                    Date = base.Date;
            };
        }

        public new DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public string DefaultText
        {
            get => (string)GetValue(DefaultTextProperty);
            set => SetValue(DefaultTextProperty, value);
        }

        /// <summary>
        /// A date picked in the underlying DatePicker becomes Date. A format set from outside is
        /// kept for showing dates.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (updating)
                return;

            if (propertyName == DatePicker.DateProperty.PropertyName && base.Date != shownDate)
            {
                shownDate = base.Date;
                Date = shownDate;
            }
            else if (propertyName == FormatProperty.PropertyName)
            {
                dateFormat = Format;
                UpdateShownDate();
            }
        }

        /// <summary>
        /// Puts Date into the underlying DatePicker, or shows DefaultText while Date is empty (as a
        /// quoted literal of the date format).
        /// </summary>
        private void UpdateShownDate()
        {
            updating = true;
            try
            {
                if (Date.HasValue)
                {
                    base.Date = Date.Value;
                    shownDate = base.Date;
                    Format = dateFormat;
                }
                else
                {
                    Format = "'" + (DefaultText ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                }
            }
            finally
            {
                updating = false;
            }
        }
    }
}
