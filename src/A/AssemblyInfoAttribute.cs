using System;

namespace A
{
    /// <summary>
    /// This is the attribute class that is used to mark the assembly with LC info.
    /// </summary>
    internal class AssemblyInfoAttribute : System.Attribute
    {
        /// <summary>
        /// The text argument is accepted but never stored or exposed.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
