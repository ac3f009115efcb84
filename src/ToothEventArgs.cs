using System;
using System.Windows.Input;

namespace WPFToothSelectionControlv2
{
    public class ToothEventArgs : EventArgs
    {
        public ToothEventArgs(int toothNumber)
        {
            this.ToothNumber = toothNumber;
        }

        /// <summary>
        /// FDI number of the tooth.
        /// </summary>
        public int ToothNumber { get; private set; }
    }

    public class ToothMouseButtonEventArgs : ToothEventArgs
    {
        public ToothMouseButtonEventArgs(int toothNumber, MouseButtonEventArgs e)
            : base(toothNumber)
        {
            this.MouseButtonEventArgs = e;
        }

        public MouseButtonEventArgs MouseButtonEventArgs { get; private set; }
    }

    public delegate void ToothClickedHandler(ToothEventArgs e);
    public delegate void ToothHoverHandler(ToothEventArgs e);
    public delegate void ToothMouseDownHandler(ToothMouseButtonEventArgs e);
    public delegate void ToothMouseUpHandler(ToothMouseButtonEventArgs e);
    internal delegate void ToothReleasedHandler(AbstractJaw jaw);
    public delegate void ConnectorClickedHandler(ConnectorEventArgs e);
    public delegate void ToothColorKeyChangedHandler(string oldKey, string newKey, ToothControl item);
    public delegate void DragDropCopyToothControlHandler(ToothControl source, ToothControl target);
}
