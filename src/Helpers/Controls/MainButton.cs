using Xamarin.Forms;

namespace CMSMobile.Helpers.Controls
{
    /// <summary>
    /// A big button of the main page that shows its own colours while it is disabled, e.g. while
    /// its command cannot run because no project is loaded.
    /// </summary>
    public class MainButton : Button
    {
        /// <summary>
        /// Background colour while the button is disabled
        /// </summary>
        public static readonly BindableProperty DisabledBackgroundColorProperty =
            BindableProperty.Create(nameof(DisabledBackgroundColor), typeof(Color), typeof(MainButton), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((MainButton)bindable).UpdateColors());

        /// <summary>
        /// Text colour while the button is disabled
        /// </summary>
        public static readonly BindableProperty DisabledTextColorProperty =
            BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(MainButton), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((MainButton)bindable).UpdateColors());

        /// <summary>
        /// The colours set for the enabled button, kept while the disabled ones are shown
        /// </summary>
        private Color enabledBackgroundColor = Color.Default;
        private Color enabledTextColor = Color.Default;

        /// <summary>
        /// True while this class sets the shown colours itself
        /// </summary>
        private bool updating;

        public Color DisabledBackgroundColor
        {
            get => (Color)GetValue(DisabledBackgroundColorProperty);
            set => SetValue(DisabledBackgroundColorProperty, value);
        }

        public Color DisabledTextColor
        {
            get => (Color)GetValue(DisabledTextColorProperty);
            set => SetValue(DisabledTextColorProperty, value);
        }

        /// <summary>
        /// Colours set from outside (a style, a binding) are the enabled colours; a change of
        /// IsEnabled switches between the enabled and the disabled colours.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (updating)
                return;

            if (propertyName == BackgroundColorProperty.PropertyName)
            {
                enabledBackgroundColor = BackgroundColor;
                UpdateColors();
            }
            else if (propertyName == TextColorProperty.PropertyName)
            {
                enabledTextColor = TextColor;
                UpdateColors();
            }
            else if (propertyName == IsEnabledProperty.PropertyName)
            {
                UpdateColors();
            }
        }

        /// <summary>
        /// Shows the enabled or disabled colours. A disabled colour left at Color.Default keeps
        /// the enabled one. A colour is only set when it differs, since a value set here outranks
        /// the style's setters applied after it.
        /// </summary>
        private void UpdateColors()
        {
            var backgroundColor = !IsEnabled && DisabledBackgroundColor != Color.Default ? DisabledBackgroundColor : enabledBackgroundColor;
            var textColor = !IsEnabled && DisabledTextColor != Color.Default ? DisabledTextColor : enabledTextColor;

            updating = true;
            try
            {
                if (BackgroundColor != backgroundColor)
                    BackgroundColor = backgroundColor;
                if (TextColor != textColor)
                    TextColor = textColor;
            }
            finally
            {
                updating = false;
            }
        }
    }
}
