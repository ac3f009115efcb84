using System;

namespace WPFToothSelectionControlv2
{
    /// <summary>
    /// Connector status change event args
    /// </summary>
    public class ConnectorEventArgs : EventArgs
    {
        /// <summary>
        /// Mesial and distal ids name the two teeth on each side of the connector.
        /// </summary>
        public ConnectorEventArgs(string mesialToothId, string distalToothId,
            ConnectorControl connector, bool newState)
        {
            MesialToothId = mesialToothId;
            DistalToothId = distalToothId;
            Connector = connector;
            NewState = newState;
        }

        public string MesialToothId { get; private set; }

        public string DistalToothId { get; private set; }

        /// <summary>
        /// Set to true to cancel connector changed event.
        /// The event will not be propageted. This can be used 
        /// for implementing logic preventing/overwriting connector 
        /// checked/ulchecked state change.
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Set internally after construction, so it is unset until the raising code fills it in.
        /// </summary>
        internal AbstractJaw Jaw { get; set; }

        internal ConnectorControl Connector { get; set; }

        /// <summary>
        /// State the connector is moving to: true for checked, false for unchecked.
        /// </summary>
        public bool NewState { get; private set; }
    }
}
