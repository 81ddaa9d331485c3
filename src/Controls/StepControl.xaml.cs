/*
 * A view showing one step, with title and description text and in-progress and success flags held
 * as bindable properties. Only the in-progress flag has a change callback: when it turns true, the
 * callback switches the label to a semibold font and full opacity.
 */
using static VelmeRen.Resources.Fonts.MaterialDesignIcons;

namespace VelmeRen.Controls
{
    public partial class StepControl : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(StepControl));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(StepControl));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// The default is false, and the callback runs only when a newly set value differs from the
        /// current one.
        /// </summary>
        public static readonly BindableProperty InProgressProperty = BindableProperty.Create(nameof(InProgress), typeof(bool), typeof(StepControl),
                                                                                             propertyChanged: InProgressChanged);

        public bool InProgress
        {
            get { return (bool)GetValue(InProgressProperty); }
            set { SetValue(InProgressProperty, value); }
        }

        /// <summary>
        /// Has no change callback, so no code here reacts to it.
        /// </summary>
        public static readonly BindableProperty IsSuccessProperty = BindableProperty.Create(nameof(IsSuccess), typeof(bool), typeof(StepControl));

        public bool IsSuccess
        {
            get { return (bool)GetValue(IsSuccessProperty); }
            set { SetValue(IsSuccessProperty, value); }
        }

        public StepControl()
        {
            // Builds the XAML tree, including textLabel, which InProgressChanged dereferences.
            InitializeComponent();
        }

        static void InProgressChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            var stepControl = bindable as StepControl;
            if (stepControl != null)
            {
                // Only true is handled, so setting false again leaves the semibold font and full
                // opacity in place.
                if (stepControl.InProgress)
                {
                    stepControl.textLabel.FontFamily = "OpenSansSemibold";
                    stepControl.textLabel.Opacity = 1;
                }
            }
        }
    }
}
