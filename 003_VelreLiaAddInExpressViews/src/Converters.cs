/*
 * WPF value converters: a password strength score becomes a fill colour or a contrasting black or
 * white shade, a file path becomes its name plus a readable size, and a bool is inverted. The
 * score is scaled onto a 0–500 position and coloured by linear interpolation within four bands.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;

namespace VelreLia.AddIn.Express.Views
{
	/// <summary>
	/// The ConverterParameter picks the output: "1" gives the colour at score×4, "2" gives the
	/// colour 99 steps further along (capped at 499), and any other value gives black or white,
	/// whichever contrasts with that "2" colour.
	/// </summary>
	public class PasswordScoreToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var score = (int)value;

			if (score == 0) return Colors.Transparent;

			var pos = score * 4;

			if ((string)parameter == "1") return ComputeColor(pos);

			if ((string)parameter == "2")
			{
				var i = pos + 99;
				if (i >= 500) i = 499;
				return ComputeColor(i);
			}

			// Example: score 25 gives j = 199 and colour (255, 214, 0). Its luminance (0.299·255 +
			// 0.587·214)/255 ≈ 0.79 is above 0.5, so black is returned.
			var j = pos + 99;
			if (j >= 500) j = 499;

			var shade = 0;
			var col = ComputeColor(j);
			if ((0.299 * col.R + 0.587 * col.G + 0.114 * col.B) / 255 > 0.5)
				shade = 0;
			else shade = 255;

			return Color.FromRgb((byte)shade, (byte)shade, (byte)shade);
		}

		/// <summary>
		/// Maps a 1–500 position to a colour at alpha 170: red with green rising to yellow by 250,
		/// then moving toward dark green at 500. A position of 0 or less matches no band and gives
		/// black. Example: 100 gives G = 100/125 × 155 = 124, so the colour is (255, 124, 0).
		/// </summary>
		private Color ComputeColor(int pos)
		{
			const byte Y = 255;
			const byte Z = 0;

			byte R = 0;
			byte G = 0;
			byte B = 0;

			if (pos > 0 && pos <= 125) //very short to moderate
			{
				R = 255;
				G = Normalize(pos, 0, 125, 0, 155);
				B = Z; //0
			}
			else if (pos > 125 && pos <= 250) // moderate to strong
			{
				R = 255;
				G = Normalize(pos, 126, 250, 156, Y);
				B = Z;
			}
			else if (pos > 250 && pos <= 375) //strong to very strong
			{
				R = Normalize(pos, 251, 375, 255, 150);
				G = Normalize(pos, 251, 375, Y, 200);
				B = Normalize(pos, 251, 375, 0, 50);
			}
			else if (pos > 375)
			{
				pos = Math.Min(500, pos);
				R = Normalize(pos, 376, 500, 150, 0);
				G = Normalize(pos, 376, 500, 200, 100);
				B = Normalize(pos, 376, 500, 50, 0);
			}
			return Color.FromArgb(170, R, G, B);
		}

		/// <summary>
		/// Linearly maps pos from [src_start, src_end] onto [dest_start, dest_end]. The destination
		/// range may run downward, and the byte cast drops the fraction.
		/// </summary>
		private byte Normalize(int pos, int src_start, int src_end, int dest_start, int dest_end)
		{
			return (byte)(dest_start + ((float)(pos - src_start) / (src_end - src_start)) * (dest_end - dest_start));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class PathToFileNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (string.IsNullOrEmpty((string)value)) return null;

			// Only paths that exist on disk get a size; any other path shows just its name.
			if (File.Exists((string)value))
				return
					string.Format("{0} ({1})", Path.GetFileName((string)value),
					              CalcHumanFileSize(new FileInfo((string)value).Length));
			return Path.GetFileName((string)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private string CalcHumanFileSize(long FileSize)
		{
			string _retVal;

			double _tmpVal = FileSize;

			try
			{
				string[] lstSizeUnits = {"B", "KB", "MB", "GB", "TB"};

				int i;
				// Divides by 1024 until the value is under 1024 or the unit is TB, so 1536 bytes
				// become "1.5 KB".
				for (i = 0; _tmpVal >= 1024 && i + 1 < lstSizeUnits.Length; i++)
					_tmpVal /= 1024;

				_retVal = String.Format("{0:0.##} {1}", _tmpVal, lstSizeUnits[i]);
			}
			catch (Exception)
			{
				_retVal = FileSize.ToString();
			}

			return _retVal;
		}
	}
	/// <summary>
	/// Shows a bool the other way round, both ways, for options worded as their opposite
	/// ("Disable VelreLia" for IsEnabled).
	/// </summary>
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}
	}
}
