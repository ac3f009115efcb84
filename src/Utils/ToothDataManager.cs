using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Windows.Markup;
using System.Windows.Resources;
using WPFToothSelectionControlv2.Utils.Visitors;

namespace WPFToothSelectionControlv2.Utils
{
	/// <summary>
	/// Layout entry for one tooth, looked up by ToothId in ArchDescription.
	/// </summary>
	[Serializable]
	public class ToothControlData
	{
		public ToothControlData()
		{
		}

		/// <summary>
		/// Static, so XmlSerializer does not write it.
		/// </summary>
		public static readonly Encoding Encoding = Encoding.UTF8;
		public string ToothId { get; set; }

		public double ImageWidth { get; set; }

		public double ImageHeight { get; set; }

		public double ToothWidth { get; set; }

		public double ToothHeight { get; set; }

		public string Path { get; set; }

		public double ShiftX { get; set; }

		public double ShiftY { get; set; }

		/// <summary>
		/// INCKL. ALLE Offsets der Bounding Box des Zahns. Stellt also die z.B. die linke Pixelkante des Label-Bildes dar, ohne
		/// GridOffset und ShiftXY
		/// </summary>
		[XmlIgnore]
		public double Left { 
			// Left and Top map onto Position and are not serialized. They read 0 when Position is
			// missing.
			get
			{
				if (Position != null)
					return Position.X;
				else
					return 0;
			} 

			// Creates Position on the first set, so setting only Left leaves Y at 0.
			set
			{
				if (this.Position == null)
					this.Position = new CoordinateXY();
				this.Position.X = value;
			}
		}

		/// <summary>
		/// INCKL. ALLE Offsets der Bounding Box des Zahns. Stellt also die z.B. die obere Pixelkante des Label-Bildes dar, ohne
		/// GridOffset und ShiftXY
		/// </summary>
		[XmlIgnore]
		public double Top { 
			get
			{
				if (Position != null)
					return Position.Y;
				else
					return 0;
			} 

			set
			{
				if (this.Position == null)
					this.Position = new CoordinateXY();
				this.Position.Y = value;
			}
		}

		/// <summary>
		/// INCKL. <see cref="ShiftX"/>, also die effektiv linke Kante des Labels
		/// </summary>
		[XmlIgnore]
		public double LabelLeft
		{
			get
			{
				if (LabelPosition != null)
					return LabelPosition.X;
				else
					return 0;
			}

			// Same as for Left: creates LabelPosition on demand, and the other coordinate stays 0.
			set
			{
				if (this.LabelPosition == null)
					this.LabelPosition = new CoordinateXY();
				this.LabelPosition.X= value;
			}
		}

		/// <summary>
		/// INCKL. <see cref="ShiftY"/>, also die effektiv obere Kante des Labels
		/// </summary>
		[XmlIgnore]
		public double LabelTop
		{
			get
			{
				if (LabelPosition != null)
					return LabelPosition.Y;
				else
					return 0;
			}

			set
			{
				if (this.LabelPosition == null)
					this.LabelPosition = new CoordinateXY();
				this.LabelPosition.Y= value;
			}
		}

		/// <summary>
		/// XmlSerializer writes a byte array as base64 text.
		/// </summary>
		public byte[] ControlTemplateBytes { get; set; }

		public CoordinateXY Position { get; set; }

		public CoordinateXY LabelPosition { get; set; }
	}

	/// <summary>
	/// X and Y are written as attributes, e.g. &lt;Position X="12" Y="30" /&gt;.
	/// </summary>
	public class CoordinateXY
	{
		public CoordinateXY()
		{ }

		public CoordinateXY(double x, double y)
		{
			X = x;
			Y = y;
		}

		[XmlAttribute]
		public double X { get; set; }

		[XmlAttribute]
		public double Y { get; set; }
	}
}
