/*
 * WPF control for the lower jaw that gives AbstractJaw the teeth 31–38 and 41–48, each a
 * two-character id of quadrant digit then position. Teeth are found by the XAML name "tooth" plus
 * id. Connectors are found by "toothCon" plus quadrant, underscore and position, except that 31
 * and 41 share "connCenter". Neighbor lookups step the position digit: mesial goes toward 1 and
 * crosses to the other quadrant at the middle teeth, and distal goes toward 8 and stops there.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DentalConfig;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using WPFToothSelectionControlv2.Utils;

namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// Interaction logic for LowerJaw.xaml
    /// </summary>
    internal partial class LowerJaw : AbstractJaw
    {
        public LowerJaw()
        {
            this.InitializeComponent();
            // Insert code required on object creation below this point.
            InitializeToothControls();
            // If either dimension from ArchDescriptorProvider is nonzero, both are applied; when
            // both are zero the XAML size stays.
            double width = ArchDescriptorProvider.GetInstance().LowerJawWidth;
            double height = ArchDescriptorProvider.GetInstance().LowerJawHeight;
            if (width != 0 || height != 0)
            {
                this.Width = width;
                this.Height = height;
            }
        }
        protected override bool IsMiddleTooth(string toothId)
        {
            // GetMesialToothIdForTooth uses these two teeth to cross to the other quadrant.
            return toothId == "31" || toothId == "41";
        }
        protected override string CounterpartTooth(string toothId)
        {
            // Swaps quadrant 3 and 4 and keeps the position, so "35" gives "45"; any other first
            // character throws.
            switch (toothId[0])
            {
                case '3':
                    return $"4{toothId[1]}";
                case '4':
                    return $"3{toothId[1]}";
            }
            throw new Exception();
        }
        private void ToothControl1_Click(object sender, RoutedEventArgs e)
        {

        }

        internal override ToothControl GetToothById(string id)
        {
            return toothContainer.FindName(String.Format("tooth{0}", id)) as ToothControl;
        }

        internal override List<int> GetToothIdList()
        {
            List<int> ret = new System.Collections.Generic.List<int>();

            // Yields 31–38 followed by 41–48, sixteen ids in all.
            for (int k = 3; k < 5; k++)
            {
                for (int i = 1; i < 9; i++)
                {
                    ret.Add(k * 10 + i);
                }
            }
            return ret;
        }
        internal override ConnectorControl ConnectorForToothControl(string toothId)
        {
            // Ids with no 3 or 4 followed by a digit 1–8 are rejected.
            if(!(new Regex(@"[34][1-8]").IsMatch(toothId)))
            {
                throw new ArgumentOutOfRangeException(string.Format("Invalid Tooth ID {0}", toothId));
            }
            char quadrant = toothId[0];
            char position = toothId[1];
            if (toothId == "41" || toothId == "31")
            {
                return toothContainer.FindName("connCenter") as ConnectorControl;
            }
            else
            {
                // FindName is only used on the control's own thread. From another thread the error
                // is reported and null is returned, so callers must handle null.
                if (Dispatcher.CheckAccess())
                {
                    return this.FindName(String.Format("toothCon{0}_{1}", quadrant, position)) as ConnectorControl;
                }
                else
                {
                    ErrorReporting.HandleException(new Exception("Error: Couldn't find the ConnectorControl associated with ToothControl"), true);
                    return null;
                }
            }
        }
        protected override ToothControl CenterLeft
        {
            get
            {
                return this.tooth41;
            }
        }
        protected override ToothControl CenterRight
        {
            get
            {
                return this.tooth31;
            }
        }
        internal override string GetMesialToothIdForTooth(string ToothId)
        {
            if (IsMiddleTooth(ToothId))
            {
                return this.CounterpartTooth(ToothId);
            }
            else
            {
                // Moves the position down by one within the same quadrant, so "34" gives "33".
                // Position 1 is always a middle tooth and is handled above, so a valid id never
                // yields position 0.
                return String.Format("{0}{1}", ToothId[0], Convert.ToInt32(ToothId[1].ToString()) - 1);
            }
        }
        internal override string GetDistalToothIdForTooth(string ToothId)
        {
            // Position 8 is the last tooth, so there is no distal neighbor and null is returned.
            // Otherwise "47" gives "48".
            if (ToothId[1] == '8')
            {
                return null;
            }
            else
            {
                return String.Format("{0}{1}", ToothId[0], Convert.ToInt32(ToothId[1].ToString()) + 1);
            }
        }
        public override Point LeftAnchorLegend
        {
            get
            {
                // Anchored at the bottom-right corner of tooth 47. The right anchor uses the
                // bottom-left corner of tooth 38, as the upper jaw's use 17 and 28.
                ToothControl tooth = GetToothById("47");
                Point anchor = new Point(Canvas.GetLeft(tooth), Canvas.GetTop(tooth));
                anchor.X += tooth.Width;
                anchor.Y += tooth.Height;
                return anchor;
            }
        }
        public override Point RightAnchorLegend
        {
            get
            {
                ToothControl tooth = GetToothById("38");
                Point anchor = new Point(Canvas.GetLeft(tooth), Canvas.GetTop(tooth));
                anchor.Y += tooth.Height;
                return anchor;
            }
        }
    }
}
