/*
 * Holds legend entries as text-to-color pairs in a dictionary keyed by text, so each text appears
 * at most once. The public methods add or remove entries, and the internal members read them back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace WPFToothSelectionControlv2.Utils.Legend
{
    public class Legend : ILegend
    {
        private Dictionary<string, Color> _legend;

        public Legend()
        {
            _legend = new Dictionary<string, Color>();
        }

        public void AddLegend(string text, Color color)
        {
            // A duplicate text is rejected before Add is called, and the existing color is left
            // unchanged.
            if (_legend.ContainsKey(text))
            {
                throw new ArgumentException("Text exists already, no duplicate in dictionary allowed. Tried to add: " + text, "_legend");
            }
            _legend.Add(text, color);
        }

        /// <summary>
        /// Removing a key that is not present does nothing. The returned flag is discarded.
        /// </summary>
        public void RemoveLegend(string key)
        {
            var result = _legend.Remove(key);
        }

        internal bool IsEmpty
        {
            get { return _legend.Count == 0; }
        }

        internal int Count
        {
            get { return _legend.Count; }
        }

        internal Dictionary<string, Color> LegendPair
        {
            get { return _legend; }
        }
    }
}
