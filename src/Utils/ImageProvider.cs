/*
 * Caches frozen BitmapImages for teeth and for the connector. When ArchDescriptorProvider loaded
 * an external layout, the images come from ConfigBase.Icon; otherwise they come from embedded pack
 * resources. The cache keys do not include the source, so the first image fetched for an id is
 * reused from then on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using DentalConfig;

namespace WPFToothSelectionControlv2.Utils
{
	/// <summary>
	/// Images cachen, aus resources laden
	/// </summary>
	public class ImageProvider
	{
		public ImageProvider()
		{
		}

		/// <summary>
		/// Shared by all instances, and entries are never removed.
		/// </summary>
		private static Dictionary<string, BitmapImage> _imageCache = new Dictionary<string, BitmapImage>();
		private static BitmapImage _connector = null;
		public static BitmapImage ConnectorImage
		{
			get
			{
				if (_connector == null)
				{
					if (ArchDescriptorProvider.IsExternal)
					{
						_connector = ToBitmapImage(DentalConfig.ConfigBase.Icon["kontakt"]);
					}
					else
					{
						_connector = LoadImageFromAssembly(new Uri("WPFToothSelectionControlv2;component/Resources/ToothImage/Connector.png", UriKind.RelativeOrAbsolute));
					}
				}
				return _connector;
			}
		}

		/// <summary>
		/// Converts a <see cref="BitmapSource"/> into a <see cref="BitmapImage"/>
		/// Kopiert aus IconFactoryProvider
		/// </summary>
		/// <param name="bitmapSource">The bitmap source.</param>
		/// <returns></returns>
		private static BitmapImage ToBitmapImage(BitmapSource bitmapSource)
		{
			// Re-encodes any BitmapSource as PNG into memory, then decodes that into a
			// BitmapImage.
			PngBitmapEncoder encoder = new PngBitmapEncoder();
			MemoryStream stream = new MemoryStream();
			BitmapImage bitmapImage = new BitmapImage();

			encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
			encoder.Save(stream);

			bitmapImage.BeginInit();
			// Saving leaves the stream at its end, so without this rewind the decoder would find
			// no data.
			stream.Seek(0, SeekOrigin.Begin);
			bitmapImage.StreamSource = stream;
			bitmapImage.EndInit();

			// A frozen image can be shared across threads.
			if (bitmapImage.CanFreeze)
				bitmapImage.Freeze();

			return bitmapImage;
		}

		public static BitmapImage GetToothImage(string toothId)
		{
			if (!_imageCache.ContainsKey(toothId))
			{
				if (ArchDescriptorProvider.IsExternal)
				{
					var bitmapImage = ToBitmapImage(ConfigBase.Icon[toothId]);
					_imageCache.Add(toothId, bitmapImage);
				}
				else
				{
					// The embedded file is named after the id, so "14" loads
					// Resources/ToothImage/14.png.
					var uri = new Uri(string.Format("WPFToothSelectionControlv2;component/Resources/ToothImage/{0}.png", toothId), UriKind.RelativeOrAbsolute);
					_imageCache.Add(toothId, LoadImageFromAssembly(uri));
				}
			}
			return _imageCache[toothId];
		}

		private static BitmapImage LoadImageFromAssembly(Uri uri)
		{
			// component muss lowercase bleiben!
			var archDescriptor = Application.GetResourceStream(uri);

			var bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.StreamSource = archDescriptor.Stream;
			bitmapImage.EndInit();

			if (bitmapImage.CanFreeze)
				bitmapImage.Freeze();

			return bitmapImage;
		}
	}
}
