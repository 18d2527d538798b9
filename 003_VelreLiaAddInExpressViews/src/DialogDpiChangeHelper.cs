/*
 * Keeps a WPF window readable when it moves to a monitor with a different DPI, by scaling its size
 * and root content whenever it receives WM_DPICHANGED. Scaling is relative: each window starts
 * from ActiveFormDpi and compares every new DPI with the last one seen. PrimaryDisplayDpi reads
 * the screen's current horizontal DPI through GDI.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace VelreLia.AddIn.Express.Views
{
	public static class DialogDpiChangeHelper
	{
		public static int ActiveFormDpi { get; set; }

		public static int PrimaryDisplayDpi
		{
			get
			{
				// The screen device context is released in finally, so it is returned even if the
				// query throws.
				IntPtr screenDC = GetDC(IntPtr.Zero);
				try
				{
					return GetDeviceCaps(screenDC, LOGPIXELSX);
				}
				finally
				{
					ReleaseDC(IntPtr.Zero, screenDC);
				}
			}
		}

		public static void ScaleOnDpiChange(this Visual window)
		{
			var _windowElement = window as ContentControl;
			FrameworkElement _rootElement = null;
			if (_windowElement == null) return;
			_rootElement = _windowElement.Content as FrameworkElement;
			if (_rootElement == null) return;

			var previousDpi = 0;

			var source = PresentationSource.FromVisual(window) as HwndSource;
			previousDpi = ActiveFormDpi;

			source.AddHook(delegate(
				IntPtr hwnd,
				int msg,
				IntPtr wParam,
				IntPtr lParam,
				ref bool handled)
			{
				if (msg == WM_DPICHANGED)
				{
					// The low word of wParam carries the new X-axis DPI. Moving from 96 to 144
					// gives a factor of 1.5, so a 400-wide window becomes 600 and the content
					// scale goes from 1 to 1.5.
					var currentDpi = wParam.ToInt32() & 0xFFFF;
					var factor = (float) currentDpi / previousDpi;
					if (previousDpi != currentDpi)
					{
						DpiScale(factor);
						handled = true;
					}
					previousDpi = currentDpi;
				}
				return IntPtr.Zero;
			});

			void DpiScale(float scaleFactor)
			{
				// Multiplying the existing scale lets successive changes compound, which matches
				// comparing each DPI with the last one seen.
				var scaleTransform = _rootElement.LayoutTransform as ScaleTransform;
				if (scaleTransform == null)
				{
					scaleTransform = new ScaleTransform();
					_rootElement.LayoutTransform = scaleTransform;
				}
				_windowElement.Width *= scaleFactor;
				_windowElement.Height *= scaleFactor;
				scaleTransform.ScaleX *= scaleFactor;
				scaleTransform.ScaleY *= scaleFactor;
				//make it render right away
				_windowElement.UpdateLayout();
			}
		}

		#region windows API private

		private const int WM_DPICHANGED = 0x02E0;
		private const int LOGPIXELSX = 88;
		private const int LOGPIXELSY = 90;

		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		#endregion
	}
}
