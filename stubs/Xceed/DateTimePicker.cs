// Stand-in for the Xceed WPF toolkit's DateTimePicker, which is not served here: a text box that
// shows Value as a date and time, reads back what is typed when it loses focus, and keeps Value
// between Minimum and Maximum.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      (d, e) => ((DateTimePicker)d).ShowValue(),
                                                                      (d, v) => ((DateTimePicker)d).Clamp((DateTime?)v)));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(DateTime?), typeof(DateTimePicker),
                                        new FrameworkPropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(DateTime?), typeof(DateTimePicker),
                                        new FrameworkPropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTime? Minimum
        {
            get { return (DateTime?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public DateTime? Maximum
        {
            get { return (DateTime?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Text that is no date puts the last good value back.
            if (DateTime.TryParse(Text, out var typed))
            {
                Value = typed;
            }
            ShowValue();
            base.OnLostFocus(e);
        }

        private void ShowValue()
        {
            Text = Value?.ToString("g") ?? string.Empty;
        }

        private DateTime? Clamp(DateTime? value)
        {
            if (value < Minimum) return Minimum;
            if (value > Maximum) return Maximum;
            return value;
        }
    }
}
