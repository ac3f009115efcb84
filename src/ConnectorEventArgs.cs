/*
 * Describes a requested connector state change: the teeth on each side of the connector, the
 * connector itself and the state it would take. Handlers can set Cancel.
 */
using System;

namespace WPFToothSelectionControlv2
{
    public class ConnectorEventArgs : EventArgs
    {

        public ConnectorEventArgs(string mesialToothId, string distalToothId, ConnectorControl connector, bool newState)
        {
            this.MesialToothId = mesialToothId;
            this.DistalToothId = distalToothId;
            this.Connector = connector;
            this.NewState = newState;
        }

        public string MesialToothId { get; private set; }
        public string DistalToothId { get; private set; }

        /// <summary>
        /// The only member handlers can set from outside the assembly.
        /// </summary>
        public bool Cancel { get; set; }


        internal AbstractJaw Jaw { get; set; }
        internal ConnectorControl Connector { get; set; }
        public bool NewState { get; private set; }
    }
}
