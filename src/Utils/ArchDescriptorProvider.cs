/*
 * Loads one shared ArchDescription the first time GetInstance is called and keeps it. An external
 * layout file in the config directory is used only if the icon folder beside the application holds
 * the matching set of tooth icons. Otherwise the layout comes from the embedded resource.
 * IsExternal records which source was used, and ImageProvider reads it to choose where images come
 * from.
 */
using DentalConfig;
using DentalConfig.Utils;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace WPFToothSelectionControlv2.Utils
{
	/// <summary>
	/// Simpler Singleton, um die Arch Description nur 1x anfragen zu müssen. Besteht nur aus einer statischen Methode GetInstance().
	/// Versucht erst eine externe Datei zu bekommen, andernfalls wird die Default aus der .dll geholt
	/// </summary>
	class ArchDescriptorProvider
	{
		private static ArchDescription _archDescription = null;

		private static bool _isExternal = false;
		public static bool IsExternal { get => _isExternal; private set => _isExternal = value; }

		public ArchDescriptorProvider()
		{
		}

		public static ArchDescription GetInstance()
		{
			if (_archDescription == null)
			{
				// The out parameter writes straight into the cached field, and it is null when the
				// external load fails.
				if(!CheckAndLoadExternal(out _archDescription))
				{
					Stream stream = null;
					try
					{
						stream = Application.GetResourceStream(new Uri("WPFToothSelectionControlv2;component/Resources/ArchonWPF.xml", UriKind.RelativeOrAbsolute)).Stream;

						_archDescription = ArchDescription.Load(stream);
					}
					catch (Exception e)
					{
						// After this message the field stays null, so the next call tries loading
						// again.
						MessageBox.Show("Beschreibungsdatei für Kiefer-Layout konnte nicht gefunden/geöffnet werden: " + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
					}
					finally
					{
						if (stream != null)
						{
							stream.Close();
						}
					}
				}
			}
			return _archDescription;
		}

		private static bool CheckAndLoadExternal(out ArchDescription archDescr)
		{
			archDescr = null;
			string archDescFile = Path.Combine(ConfigBase.ApplicationSettings.ConfigDir, "WpfSelectionControlArchDescr_config.dat");
			if(!File.Exists(archDescFile))
			{
				return false;
			}

			// The icon folder must exist alongside the layout file, because its icons are loaded
			// into ConfigBase.Icon together with the layout.
			string iconFolder = Path.Combine(ConfigBase.ApplicationSettings.AppDir, @"IconFactory\Grundiert"); 
			if (!Directory.Exists(iconFolder))
			{
				return false;
			}

			try
			{
				string[] iconFiles = Directory.GetFiles(iconFolder, "*.png");
				// At least 33 png files are needed, and exactly 33 of them must match the name
				// pattern. A name is a quadrant 1 to 4 and a position 1 to 8, optionally after
				// "heft_", "heft_oben" or "heft_unten_", and optionally followed by "_112",
				// ignoring case. For example, "heft_unten_34" and "18_112" both match.
				if (iconFiles.Length < 33)
				{
					return false;
				}

				// Nicht irgendwelche Icons im Folder sondern auch die richtigen
				if (iconFiles.Where(f => Regex.IsMatch(Path.GetFileNameWithoutExtension(f), "^(heft_(oben|unten_)?)?[1-4][1-8](_112)?$", RegexOptions.IgnoreCase)).Count() != 33)
				{
					return false;
				}

				archDescr = ArchDescription.Load(archDescFile);
				ConfigBase.Icon.Load(iconFolder);

				// This is set only after both the layout and the icons have loaded without
				// throwing.
				_isExternal = true;
			}
			catch (Exception e)
			{
				// Any exception is traced, and the caller falls back to the embedded resource.
				System.Diagnostics.Trace.WriteLine(e);
				archDescr = null;
				return false;
			}

			return true;
		}
	}
}
