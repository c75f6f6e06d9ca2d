/*
 * Writes a message on a new line of the current document's command line.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace User_Functions
{
    public static class User_Handler
    {
        public static void WriteLine(string message)
        {
            Application.DocumentManager.CurrentDocument.Editor.WriteMessage("\n" + message);
        }
    }
}
