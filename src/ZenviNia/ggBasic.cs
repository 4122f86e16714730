namespace ZenviNia
{
    internal static class ggBasic
    {
        /// <summary>
        /// Writes a line to the Rhino command line.
        /// </summary>
        internal static void printMessage(string message)
        {
            Rhino.RhinoApp.WriteLine(message);
        }
    }
}
