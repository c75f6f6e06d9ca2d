// A stand-in of the host's API (Autodesk.AutoCAD.EditorInput): the command line on a text reader and writer.
using System.IO;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel
    }

    public class PromptResult
    {
        public PromptStatus Status { get; internal set; }
        public string StringResult { get; internal set; }
    }

    public class PromptFileNameResult : PromptResult
    {
    }

    public class PromptStringOptions
    {
        public PromptStringOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        // Each answer is a whole line here, so spaces are always allowed.
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public class Editor
    {
        readonly TextReader input;
        readonly TextWriter output;

        internal Editor(TextReader input, TextWriter output)
        {
            this.input = input ?? System.Console.In;
            this.output = output ?? System.Console.Out;
        }

        public void WriteMessage(string message)
        {
            output.Write(message);
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            bool offersDefault = options.UseDefaultValue && !string.IsNullOrEmpty(options.DefaultValue);
            WriteMessage(options.Message + (offersDefault ? $" <{options.DefaultValue}>" : "") + ": ");
            string line = input.ReadLine();
            if (line == null)
            {
                return new PromptResult { Status = PromptStatus.Cancel };
            }
            if (line.Length == 0 && options.UseDefaultValue)
            {
                line = options.DefaultValue;
            }
            return new PromptResult { Status = PromptStatus.OK, StringResult = line };
        }

        /// <summary>
        /// Reads the path as a typed line, with an empty line or end of input counting as cancel,
        /// unlike AutoCAD, which shows a file dialog when FILEDIA is 1.
        /// </summary>
        public PromptFileNameResult GetFileNameForOpen(string message)
        {
            WriteMessage(message);
            string line = input.ReadLine();
            if (string.IsNullOrEmpty(line))
            {
                return new PromptFileNameResult { Status = PromptStatus.Cancel };
            }
            return new PromptFileNameResult { Status = PromptStatus.OK, StringResult = line };
        }
    }
}
