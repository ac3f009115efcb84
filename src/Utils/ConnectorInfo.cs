/*
 * Holds one connector entry for the XML layout. Left and Top are read-only shortcuts to Position
 * that XML ignores, and they return 0 when Position is missing.
 */
using System.Xml.Serialization;

namespace WPFToothSelectionControlv2.Utils
{
	public class ConnectorInfo
	{
		public ConnectorInfo()
		{
		}

		public string Id { get; set; }

		[ XmlIgnore()]
		public double Left { 
			get
			{
				if (Position != null)
					return Position.X;
				else
					return 0;
			} 
		}

		[ XmlIgnore()]
		public double Top { 
			get
			{
				if (Position != null)
					return Position.Y;
				else
					return 0;
			} 
		}

		public CoordinateXY Position { get; set; }
	}
}
