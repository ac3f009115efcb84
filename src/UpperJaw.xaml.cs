/*
 * Lays out the upper jaw as FDI quadrants 1 and 2 and finds its tooth and connector controls by
 * their XAML names, such as "tooth17", "toothCon1_7" and "connCenter". The constructor takes the
 * jaw size from the shared ArchDescription. IsMiddleTooth and CounterpartTooth handle the midline
 * between 11 and 21, and the mesial and distal lookups build on them to step from tooth to tooth.
 * The legend anchors are read from the canvas positions of teeth 17 and 28.
 */
using System;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using DentalConfig;
using WPFToothSelectionControlv2.Utils;

namespace WPFToothSelectionControlv2
{
	/// <summary>
	/// Interaction logic for UpperJaw.xaml
	/// </summary>
	internal partial class UpperJaw : AbstractJaw
	{
		/// <summary>
		/// Both central teeth, 11 and 21, share this one connector.
		/// </summary>
		private const string CenterConnectorId = "connCenter";

		public UpperJaw()
			:base()
		{
			InitializeComponent();
			// This runs after InitializeComponent, which creates the named XAML elements.
			InitializeToothControls();
			double width = ArchDescriptorProvider.GetInstance().UpperJawWidth;
			double height = ArchDescriptorProvider.GetInstance().UpperJawHeight;

			// The XAML size is kept only when both values are 0. If either value is nonzero, both
			// are applied, so width 400 with height 0 sets Height to 0.
			if (width != 0 || height != 0)
			{
				this.Width = width;
				this.Height = height;
			}


		}

		protected override bool IsMiddleTooth(string toothId)
		{
			return toothId == "11" || toothId == "21";
		}

		/// <summary>
		/// Mirrors a tooth across the midline by swapping quadrant digit 1 and 2, so "14" gives
		/// "24" and "23" gives "13". Any other first character throws.
		/// </summary>
		protected override string CounterpartTooth(string toothId)
		{
			switch (toothId[0])
			{
				case '1':
					return string.Format("2{0}", toothId[1]);
				case '2':
					return string.Format("1{0}", toothId[1]);
			}
			throw new Exception();
		}

		private void ToothControl1_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Returns null when no element has that name or the element is not a ToothControl.
		/// </summary>
		internal override ToothControl GetToothById(string id)
		{
			return this.toothContainer.FindName(string.Format("tooth{0}", id)) as ToothControl;
		}

		/// <summary>
		/// Gives 16 ids in order, 11 to 18 and then 21 to 28.
		/// </summary>
		internal override List<int> GetToothIdList()
		{
			var list = new List<int>();

			for (int quad = 1; quad < 3; quad++)
			{
				for (int pos = 1; pos < 9; pos++)
				{
					list.Add(quad * 10 + pos);
				}
			}
			return list;
		}

		/// <summary>
		/// Diese obscure Methode sucht auf Basis eines gegebenen Teeth ID (in FDI) den dazugehörigen Connector.
		/// </summary>
		/// <param name="toothId"></param>
		/// <returns></returns>
		internal override ConnectorControl ConnectorForToothControl(string toothId)
		{
			// Ids that do not contain quadrant 1 or 2 followed by a position from 1 to 8 are
			// rejected.
			if (!new Regex(@"[12][1-8]").IsMatch(toothId))
				throw new ArgumentOutOfRangeException($"Provided ID {toothId} is not a valid Tooth ID");

			char quartile = toothId[0];
			char pos = toothId[1];

			if (toothId == "11" || toothId == "21")
			{
				return this.toothContainer.FindName(CenterConnectorId) as ConnectorControl;
			}

			// FindName is only called on the UI thread. The name is quadrant and position, e.g.
			// "14" gives "toothCon1_4".
			if (this.Dispatcher.CheckAccess())
				return this.FindName($"toothCon{quartile}_{pos}") as ConnectorControl;

			//Quasi nie mehr benötigt, als der Load ins UI mit Dispatcher:Invoke abgefangen wird
			ErrorReporting.HandleException(new Exception("ConnectorControl muss im UI threaded abgerufttttwerden"), true);
			// When called off the UI thread, the error is reported and the caller gets null.
			return null;
		}

		/// <summary>
		/// Steps one position toward the midline, so "14" gives "13". The central teeth cross over
		/// instead, so "11" gives "21".
		/// </summary>
		internal override string GetMesialToothIdForTooth(string ToothId)
		{
			if (IsMiddleTooth(ToothId))
				return CounterpartTooth(ToothId);
			return string.Format("{0}{1}", ToothId[0], (Convert.ToInt32(ToothId[1].ToString()) - 1));
		}

		/// <summary>
		/// Steps one position away from the midline, so "14" gives "15". Position 8 is the last one
		/// and gives null.
		/// </summary>
		internal override string GetDistalToothIdForTooth(string ToothId)
		{
			if (ToothId[1] == '8')
				return null;
			return string.Format("{0}{1}", ToothId[0], (Convert.ToInt32(ToothId[1].ToString()) + 1));
		}

		protected override ToothControl CenterLeft
		{
			get { return this.tooth11; }
		}

		protected override ToothControl CenterRight
		{
			get { return this.tooth21; }
		}
		/// <summary>
		/// Uses the top-right corner of tooth 17, which is its canvas Left plus its Width.
		/// </summary>
		public override Point LeftAnchorLegend
		{
			get
			{
				var bounds = GetToothById("17");
				var position = new Point(Canvas.GetLeft(bounds), Canvas.GetTop(bounds));
				position.X += bounds.Width;
				return position;
			}
		}
		/// <summary>
		/// Uses the top-left corner of tooth 28.
		/// </summary>
		public override Point RightAnchorLegend
		{
			get
			{
				var bounds = GetToothById("28");
				return new Point(Canvas.GetLeft(bounds), Canvas.GetTop(bounds));
			}
		}
	}
}
