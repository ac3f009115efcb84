using System.Windows.Media;

namespace WPFToothSelectionControlv2.Utils.Legend
{
    /// <summary>
    /// Legend texts with their colours.
    /// </summary>
    public interface ILegend
    {
        void AddLegend(string text, Color color);

        void RemoveLegend(string key);
    }
}
