using System;

namespace App.Printing
{
    public class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The argument is accepted and discarded; the attribute keeps no data.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
