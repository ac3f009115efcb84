using System;
using System.Windows;
using System.Windows.Media;
using WPFToothSelectionControlv2;

namespace ToothSelectionExample
{
    /// <summary>
    /// The host's part: licence init, the control in a window, a legend, a coloured tooth, and
    /// what the control reports.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            DentalLCTSC.Init(LCDefinitions.CompiledID);
            var app = new Application();

            var control = new ToothSelectionControl();
            control.AddLegend("Crown", Colors.Gold);
            control.AddLegend("Bridge", Colors.SteelBlue);
            control["16"].ToothColorKey = "Crown";
            control.ToothClicked += e => Console.WriteLine($"Tooth {e.ToothNumber} clicked");
            control.ConnectorClicked += e =>
                Console.WriteLine($"Connector {e.MesialToothId}-{e.DistalToothId} {(e.NewState ? "checked" : "unchecked")}");

            var window = new Window { Title = "Tooth selection", Width = 900, Height = 500, Content = control };
            app.Run(window);
        }
    }
}
