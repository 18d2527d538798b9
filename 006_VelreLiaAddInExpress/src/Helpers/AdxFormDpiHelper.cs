/*
 * Keeps a WPF view hosted in an Add-in Express Outlook form scaled to the monitor DPI. It stores
 * the form's DPI in DialogDpiChangeHelper.ActiveFormDpi when the form is activated and when its
 * DPI changes. It also multiplies the hosted element's layout scale by the change factor.
 */
using VelreLia.AddIn.Express.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using AddinExpress.OL;

namespace VelreLia.AddIn.Express.Helpers
{
    public static class AdxFormDpiHelper
    {
        public static void ScaleOnDpiChange(this ADXOlForm form, ElementHost host)
        {
            {
                form.Activated += (s, e) =>
                {
                    DialogDpiChangeHelper.ActiveFormDpi = form.DPI;
                };
                form.ADXDPIChanged += (s, e) =>
                {
                    DialogDpiChangeHelper.ActiveFormDpi = form.DPI;
                    if (!(host.Child is FrameworkElement child))
                      return;
                    if (!(child.LayoutTransform is System.Windows.Media.ScaleTransform scaleTransform))
                    {
                      scaleTransform = new System.Windows.Media.ScaleTransform();
                      child.LayoutTransform = scaleTransform;
                    }
                    // Factors multiply into the existing scale, so successive changes compound:
                    // factors 1.25 then 0.8 bring a 1.0 scale back to 1.0.
                    scaleTransform.ScaleX *= e.DPIFactor;
                    scaleTransform.ScaleY *= e.DPIFactor;
                };
            }
        }
    }
}
