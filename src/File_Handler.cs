using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;

namespace File_Functions
{
    public static class File_Handler
    {
        /// <summary>
        /// Asks for a file to open. Returns false when the prompt is cancelled.
        /// </summary>
        public static bool try_select_a_file(ref string filePath)
        {
            Editor editor = Application.DocumentManager.CurrentDocument.Editor;

            PromptFileNameResult promptResult = editor.GetFileNameForOpen("\nSelect color mapping file : ");
            if (promptResult.Status != PromptStatus.OK)
            {
                return false;
            }

            filePath = promptResult.StringResult;
            return true;
        }
    }
}
