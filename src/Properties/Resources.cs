/*
 * Exposes the Readme text by looking it up in the assembly's Resources table.
 */
using System.Resources;

namespace Sudoku.Properties
{
    /// <summary>
    /// Reads the strings of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager _ResourceManager = new ResourceManager("Sudoku.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Each read calls GetString again; the value is not cached here.
        /// </summary>
        internal static string Readme { get { return _ResourceManager.GetString("Readme"); } }
    }
}
