/*
 * A TextBox that draws its own content in OnRender: either the real Text or, when ShowClearText is
 * false, a row of PasswordChar of the same length, painted with ForegroundBrush. Text and the
 * PasswordText dependency property are kept in step both ways: user edits copy Text into
 * PasswordText, and an outside change to PasswordText copies into Text. _InternalUpdateFlag marks
 * the second direction so that copy does not run back through OnTextChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelreLia.AddIn.Express.Views
{
    /// <summary>
    /// Interaction logic for PasswordTextBox.xaml
    /// </summary>
    public partial class PasswordTextBox : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// AffectsRender makes a toggle redraw the control, switching between clear and masked
        /// text.
        /// </summary>
        public static readonly DependencyProperty ShowClearTextProperty =
            DependencyProperty.Register("ShowClearText", typeof(bool), typeof(PasswordTextBox),
                                        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PasswordCharProperty =
            DependencyProperty.Register("PasswordChar", typeof(char), typeof(PasswordTextBox),
                                        new FrameworkPropertyMetadata('●', FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Runs when PasswordText changes, for example from a binding; if it already equals Text
        /// nothing happens, which ends the echo after OnTextChanged has just pushed Text here.
        /// </summary>
        public static readonly DependencyProperty PasswordTextProperty =
                             DependencyProperty.Register("PasswordText", typeof(string), typeof(PasswordTextBox),
                             new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, (sender, e) =>
                             {
                                 var thiz = (PasswordTextBox)sender;
                                 if (thiz.Text != thiz.PasswordText)
                                 {
                                     // With the flag raised, OnTextChanged skips writing back:
                                     // setting PasswordText to "abc" sets Text to "abc" without a
                                     // second PasswordText assignment.
                                     thiz._InternalUpdateFlag = true;
                                     thiz.Text = thiz.PasswordText;
                                     thiz._InternalUpdateFlag = false;
                                 }
                             }));

        public PasswordTextBox()
        {
            this.InitializeComponent();
        }

        public bool ShowClearText
        {
            get { return (bool)this.GetValue(ShowClearTextProperty); }
            set { this.SetValue(ShowClearTextProperty, value); }
        }

        public char PasswordChar
        {
            get { return (char)this.GetValue(PasswordCharProperty); }
            set { this.SetValue(PasswordCharProperty, value); }
        }

        public string PasswordText
        {
            get { return (string)this.GetValue(PasswordTextProperty); }
            set { this.SetValue(PasswordTextProperty, value); }
        }

        public System.Windows.Media.Brush ForegroundBrush
        {
            get { return (System.Windows.Media.Brush)this.GetValue(ForegroundBrushProperty); }
            set { this.SetValue(ForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Registered without AffectsRender, unlike the other three properties, so assigning a new
        /// brush does not by itself mark the control for a redraw.
        /// </summary>
        public static readonly DependencyProperty ForegroundBrushProperty =
            DependencyProperty.Register("ForegroundBrush", typeof(Brush), typeof(PasswordTextBox),
                              new PropertyMetadata(SystemColors.ControlTextBrush));

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            string text = null;
            if (this.ShowClearText)
            {
                text = this.Text;
            }
            else
            {
                // Masking keeps only the length: with the default character, Text "abc" is drawn
                // as three ● characters.
                text = new string(this.PasswordChar, this.Text.Length);
            }


            // The typeface is built from the control's own font settings so the drawn string uses
            // the same font as the TextBox.
            var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);

            // Create data for text rendering.
            var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, this.FontSize, this.ForegroundBrush);

            // Center the text within the textbox to roughly match the control's behaviour
            drawingContext.DrawText(formattedText, new System.Windows.Point(this.Padding.Left + 2, (this.Height - formattedText.Height) / 2));
        }
        /// <summary>
        /// True only while the PasswordText callback is assigning Text.
        /// </summary>
        bool _InternalUpdateFlag = false;

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!this._InternalUpdateFlag)
            {
                // User input flows to PasswordText; the resulting callback finds Text already
                // equal and stops there.
                this.PasswordText = this.Text;
            }
        }
    }
}
