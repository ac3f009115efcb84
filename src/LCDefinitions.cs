/*
 * Declares a single public integer constant.
 */
using A;

namespace WPFToothSelectionControlv2
{
    public class LCDefinitions
    {

        /// <summary>
        /// Callers compile this value in, so changing it requires rebuilding them.
        /// </summary>
        public const int CompiledID = 0;

    }


}
