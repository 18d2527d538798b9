// Stand-in for FontAwesome.WPF's ImageAwesome, which is not served here: an element that draws the
// named icon as a simple outline of its own (not the Font Awesome glyph) over the whole box.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>
    /// The icons that the views show.
    /// </summary>
    public enum FontAwesomeIcon
    {
        Trash,
        Database,
        FolderOpen
    }

    /// <summary>
    /// Draws Icon scaled to its Width and Height; the whole box takes mouse input.
    /// </summary>
    public class ImageAwesome : FrameworkElement
    {
        // Outlines on a 16 x 16 grid.
        private static readonly Dictionary<FontAwesomeIcon, string> Outlines = new Dictionary<FontAwesomeIcon, string>
        {
            { FontAwesomeIcon.Trash, "M2,4 H14 M6,4 V2 H10 V4 M3.5,4 L4.5,15 H11.5 L12.5,4 M6.5,7 V12 M9.5,7 V12" },
            { FontAwesomeIcon.Database, "M2,4 A6,2 0 1 0 14,4 A6,2 0 1 0 2,4 V12 A6,2 0 0 0 14,12 V4 M2,8 A6,2 0 0 0 14,8" },
            { FontAwesomeIcon.FolderOpen, "M1,13 V3 H6 L7.5,5 H13 V7 M1,13 L3.5,7 H15.5 L13,13 Z" },
        };

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(ImageAwesome),
                                        new FrameworkPropertyMetadata(FontAwesomeIcon.Trash, FrameworkPropertyMetadataOptions.AffectsRender));

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            var geometry = Geometry.Parse(Outlines[Icon]).Clone();
            geometry.Transform = new ScaleTransform(RenderSize.Width / 16, RenderSize.Height / 16);
            drawingContext.DrawGeometry(null, new Pen(IsEnabled ? Brushes.Black : Brushes.Gray, 1.5), geometry);
        }
    }
}
