/*
 * Holds the jaw layout read from XML: tooth and connector positions, jaw sizes, label font and
 * outline settings, and the id prefix of each quadrant. Load deserializes the public properties
 * with XmlSerializer and then calls Init, which builds the lookup tables used by the indexer and
 * GetConnector. Those lookups work only on objects that came from Load. SaveToFile writes the
 * public properties back as XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace WPFToothSelectionControlv2.Utils
{
	public class ArchDescription
	{
		public ArchDescription()
		{
		}

		public List<ToothControlData> ToothInfos { get; set; }

		public List<ConnectorInfo> ConnectorInfos { get; set; }

		/// <summary>
		/// These tables are private, so XmlSerializer leaves them out. Only Init fills them.
		/// </summary>
		private Dictionary<string, ToothControlData> _dicTeeth = new Dictionary<string, ToothControlData>();
		private Dictionary<string, ConnectorInfo> _dicConn = new Dictionary<string, ConnectorInfo>();

		public double UpperJawWidth { get; set; }

		public double UpperJawHeight { get; set; }

		public double LowerJawWidth { get; set; }

		public double LowerJawHeight { get; set; }

		public int ToothLabelFontSize { get; set; }

		public int ToothLabelOutlineThickness { get; set; }

		public int? ToothColorOffset { get; set; }

		public int MaxFontSizeForLegend { get; set; }

		/// <summary>
		/// First characters of the tooth ids of each quadrant; FDI gives "2", "1", "3" and "4".
		/// </summary>
		public string ToothIdPrefixUpperLeft { get; set; } = "2";
		public string ToothIdPrefixUpperRight { get; set; } = "1";
		public string ToothIdPrefixLowerLeft { get; set; } = "3";
		public string ToothIdPrefixLowerRight { get; set; } = "4";

		public int? ToothLabelOutlineThicknessDivider { get; set; }
		public double? ToothLabelOutlineThicknessScaleFactorForSmallViewArea { get; set; }
		public double? ToothLabelOutlineThicknessThreshold2ScaleFrom { get; set; }
		public double? ToothLabelOutlineThicknessMaxScaleFactor { get; set; }

		/// <summary>
		/// An unknown id throws KeyNotFoundException, while GetConnector returns null instead.
		/// </summary>
		public ToothControlData this[string toothId] {
			get
			{
				return _dicTeeth[toothId];
			}
		}

		/// <summary>
		/// The argument is matched against ConnectorInfo.Id.
		/// </summary>
		public ConnectorInfo GetConnector(string toothId)
		{
			if (_dicConn.ContainsKey(toothId))
				return _dicConn[toothId];
			else
				return null;
		}

		/// <summary>
		/// A duplicate id in either list makes Dictionary.Add throw, and that fails Load. A null
		/// list just leaves its table empty.
		/// </summary>
		private void Init()
		{
			if (ToothInfos != null)
			{
				foreach (ToothControlData tcd in ToothInfos)
				{
					_dicTeeth.Add(tcd.ToothId, tcd);
				}
			}

			if (ConnectorInfos != null)
			{
				foreach (ConnectorInfo ci in ConnectorInfos)
				{
					_dicConn.Add(ci.Id, ci);
				}
			}
		}

		public static ArchDescription Load(string fileName)
		{
			// FileShare.ReadWrite lets other processes keep the file open for writing while it is
			// read.
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return ArchDescription.Load(stream);
			}
		}

		public static ArchDescription Load(Stream stream)
		{
			var serializer = new XmlSerializer(typeof(ArchDescription));
			ArchDescription result = null;

			// Disposing the StreamReader also disposes the stream the caller passed in.
			using (StreamReader reader = new StreamReader(stream))
			{
				result = (ArchDescription)serializer.Deserialize(reader);
			}
			// Init must come after deserialization, because only the lists are filled by
			// XmlSerializer.
			result.Init();
			return result;
		}

		public void SaveToFile(string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ArchDescription));
			try
			{
				// FileMode.Create overwrites an existing file. Any error is only written to the
				// console and is not passed to the caller.
				using (var fS = new FileStream(fileName, FileMode.Create))
					serializer.Serialize(fS, this);
				Console.WriteLine("Neue Arch Description gespeichert: " + fileName);
			}
			catch (Exception e)
			{
				Console.WriteLine("Fehler beim Speichern der Arch description in Datei: " + Environment.NewLine + e.ToString());
			}
		}
	}
}
