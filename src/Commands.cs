/*
 * Colours each block reference in model space by the value of one attribute, through the ATTCOLOR
 * command. The command asks for an attribute name or a keyword, unlocks all layers, and then
 * builds a value-to-colour mapping in a Logics instance, from a file or from a scan of the
 * drawing, or resets colours instead. It then applies that mapping, prints it, prints any
 * collected errors and locks the layers again. The Logics instance holds all the shared state:
 * colorMapping, the Message error text and UserString, which is backed by a persisted user
 * setting. TryGetUserString must succeed before anything else runs, and the mapping must be filled
 * before ExecuteColorMapping, which does nothing while the mapping is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;

using Exception = System.Exception;
using Autodesk.AutoCAD.EditorInput;
using User_Functions;
using Layer_Functions;
using Block_Functions;
using File_Functions;
using System.Linq;
using System.Text.RegularExpressions;

namespace Color_By_Attribute
{
    public class Commands
    {
        [CommandMethod("ATTCOLOR")]
        public void cmd_attcolor()
        {
            User_Handler.WriteLine("color blocks with using attribute value");

            Database database = HostApplicationServices.WorkingDatabase;
            Logics logics = new Logics();

            var lockedLayers = Layer_Handler.GetLockedLayers(database);
            var has_user_string = logics.TryGetUserString();
            if (!has_user_string) return;

            User_Handler.WriteLine($"User String : {logics.UserString}");

            Layer_Handler.UnlockAllLayers(database);

            // The keyword match ignores case, so typing "file" or "Reset" also selects these
            // branches.
            if (string.Equals(logics.UserString, logics.FileKeyword, StringComparison.InvariantCultureIgnoreCase))
            {
                logics.ReadColorMappingFromFile();
            }
            else if (string.Equals(logics.UserString, logics.ResetKeyword, StringComparison.InvariantCultureIgnoreCase))
            {
                // After a reset the mapping stays empty, so ExecuteColorMapping below returns at
                // once and the ByLayer colours are kept.
                logics.ResetColor();
            }
            else
            {
                logics.ReadColorMappingFromModel();
            }
            logics.ExecuteColorMapping();
            logics.PrintColorMapping();
            // Message starts as null and is only filled by the model scan and the reset. When it
            // is set, its text begins with a newline.
            if (logics.Message != null) User_Handler.WriteLine(logics.Message);

            Layer_Handler.LockLayers(database, lockedLayers);
        }
    }


    /// <summary>
    /// Keeps the chosen attribute name, the mapping from trimmed upper-case attribute values to
    /// AutoCAD colour index numbers, and the errors collected during a run.
    /// </summary>
    class Logics
    {
        public string FileKeyword { get; private set; }
        public string ResetKeyword { get; private set; }

        internal string Message { get; set; }

        /// <summary>
        /// The getter and setter go straight to the attribute_value user setting. A keyword is
        /// stored for this run but is not saved, so the next prompt still offers the last real
        /// attribute name as its default.
        /// </summary>
        internal string UserString
        {
            get
            {
                return Properties.Settings.Default.attribute_value;
            }
            set
            {
                Properties.Settings.Default.attribute_value = value;
                if (!UserString.Equals(FileKeyword, StringComparison.InvariantCultureIgnoreCase) &&
                     !UserString.Equals(ResetKeyword, StringComparison.InvariantCultureIgnoreCase))
                {
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Keys are trimmed and upper-cased so that "roof " and "ROOF" share one entry. File values
        /// fall between 1 and 255, and scanned values are even numbers from 2 to 254.
        /// </summary>
        readonly Dictionary<string, int> colorMapping;

        public Logics()
        {
            colorMapping = new Dictionary<string, int>();
            FileKeyword = "FILE";
            ResetKeyword = "RESET";
        }


        /// <summary>
        /// Returns false when the prompt is cancelled, or when both the input and the stored
        /// default are blank. Otherwise UserString holds the name or keyword to use.
        /// </summary>
        internal bool TryGetUserString()
        {
            Editor editor = Application.DocumentManager.CurrentDocument.Editor;

            // With the current keywords the prompt ends in "[FILE/RESET]". Spaces are allowed, so
            // names and values that contain them can be typed.
            string promptMessage = $"\nPlease input attribute for coloring  : [{string.Join("/", new string[] { FileKeyword, ResetKeyword })}]";

            PromptStringOptions promptStringOptions = new PromptStringOptions(promptMessage)
            {
                AllowSpaces = true,
                DefaultValue = UserString,
                UseDefaultValue = true,
            };

            PromptResult promptResult = editor.GetString(promptStringOptions);

            if (promptResult.Status != PromptStatus.OK)
            {
                User_Handler.WriteLine("Program exited by user.");
                return false;
            }

            // A blank answer keeps the stored UserString. It only ends the command when there is
            // no stored value to fall back on.
            if (string.IsNullOrWhiteSpace(promptResult.StringResult))
            {
                if (string.IsNullOrWhiteSpace(UserString))
                {
                    User_Handler.WriteLine("Program exited by user (empty string).");
                    return false;
                }

                return true;
            }

            UserString = promptResult.StringResult;
            return true;
        }

        /// <summary>
        /// The file's first line is the attribute name, which may contain only letters, digits and
        /// underscores. Each later line has the form "VALUE:INDEX". For example, "Roof : 3" maps
        /// "ROOF" to colour 3.
        /// </summary>
        internal void ReadColorMappingFromFile()
        {
            // Read File
            string inputFilePath = null;
            var has_file = File_Handler.try_select_a_file(ref inputFilePath);

            if (!has_file)
            {
                User_Handler.WriteLine("Error selecting files.");
                return;
            }

            try
            {
                var inputContents = File.ReadAllLines(inputFilePath);

                // A file with fewer than two lines has a name but no mapping lines, so it is
                // reported as empty.
                if (inputContents.Count() < 2)
                {
                    User_Handler.WriteLine("Emtpy File");
                    return;
                }

                string attribute = inputContents[0];
                if (attribute is null || string.IsNullOrWhiteSpace(attribute) || !Regex.IsMatch(attribute, "^[a-zA-Z0-9_]+$"))
                {
                    User_Handler.WriteLine($"Invalid Attribute : {attribute}");
                    return;
                }
                User_Handler.WriteLine($"Selected Attribute : {attribute}");
                // Setting UserString here replaces the FILE keyword with the real attribute name,
                // which ExecuteColorMapping then reads from each block.
                UserString = attribute;


                for (int i = 1; i < inputContents.Count(); i++)
                {
                    string[] data = inputContents[i].Split(':');
                    // A line that splits into anything other than exactly two parts is skipped.
                    // That covers a missing colon and a line like "A:B:C".
                    if (data.Count() != 2) continue;

                    string key = data[0].Trim().ToUpper();
                    if (string.IsNullOrWhiteSpace(key)) continue;

                    // Indexes outside 1 to 255, such as 0, 256 or non-numbers, are skipped
                    // silently. When a key repeats, the later line wins.
                    if (int.TryParse(data[1].Trim(), out int value) && value >= 1 && value <= 255)
                    {
                        if (colorMapping.ContainsKey(key))
                        {
                            colorMapping[key] = value;
                        }
                        else
                        {
                            colorMapping.Add(key, value);
                        }
                    }
                    else continue;

                }
            }
            catch
            {
                // Any read or parse error ends the import here. Entries added before the error
                // stay in colorMapping and are still applied.
                User_Handler.WriteLine("Error reading color configuration file");
                return;
            }

            // This message also appears when the file has lines but none of them are valid.
            if (colorMapping.Count == 0)
            {
                User_Handler.WriteLine("Emtpy File");
            }
        }

        /// <summary>
        /// Builds the mapping from the drawing. Each distinct non-blank value of the attribute gets
        /// the next automatic colour, in the order the blocks are found in model space. A value
        /// already in the mapping keeps its colour.
        /// </summary>
        internal void ReadColorMappingFromModel()
        {
            if (string.IsNullOrWhiteSpace(UserString)) return;

            Database database = HostApplicationServices.WorkingDatabase;
            var color = 2;
            // Read all block properties from the drawing

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in modelSpace)
                {
                    try
                    {
                        // The scan skips entities whose layer is reported locked, entities that
                        // are not block references, and references to external drawings. The reset
                        // and apply loops use the same three filters.
                        if (Layer_Handler.IsLayerLocked(id))
                        {
                            continue;
                        }

                        BlockReference blockRef = transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (blockRef == null)
                        {
                            continue;
                        }

                        BlockTableRecord blockDef = transaction.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                        if (blockDef == null)
                        {
                            continue;
                        }
                        if (blockDef.IsFromExternalReference)
                        {
                            continue;
                        }

                        // A blank result means the block has nothing to map, so it adds no entry.
                        var attributeValue = Block_Handler.GetAttribute(id, UserString);
                        if (string.IsNullOrWhiteSpace(attributeValue))
                        {
                            continue;
                        }

                        attributeValue = attributeValue.Trim().ToUpper();
                        if (!colorMapping.ContainsKey(attributeValue))
                        {
                            colorMapping.Add(attributeValue, color);
                            // Automatic colours step by two from 2 to 254. The first value gets
                            // 2, the second 4, the 127th 254, and the 128th starts again at 2.
                            color += 2;
                            if (color > 254) color = 2;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are collected in Message, printed at the end, so one bad block
                        // does not stop the scan.
                        Message = Message + "\n" + ex.Message;
                    }
                }

                // Only reads happen inside this transaction, and committing it simply closes the
                // opened objects.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Sets every block reference that passes the filters back to ByLayer. Any error is added
        /// to Message, and the loop carries on with the next object.
        /// </summary>
        internal void ResetColor()
        {
            Database database = HostApplicationServices.WorkingDatabase;

            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in modelSpace)
                {
                    try
                    {
                        if (Layer_Handler.IsLayerLocked(id))
                        {
                            continue;
                        }

                        BlockReference blockRef = transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (blockRef == null)
                        {
                            continue;
                        }

                        BlockTableRecord blockDef = transaction.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                        if (blockDef == null)
                        {
                            continue;
                        }
                        if (blockDef.IsFromExternalReference)
                        {
                            continue;
                        }

                        // Block references are opened for read, so each one must be upgraded
                        // before its colour can be written.
                        blockRef.UpgradeOpen();
                        blockRef.Color = Color.FromColorIndex(ColorMethod.ByAci, 256); // ByLayer
                    }
                    catch (Exception ex)
                    {
                        Message = Message + "\n" + ex.Message;
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Prints each mapping entry, sorted by key, with the key left-aligned in 50 characters.
        /// For example, "ROOF" is padded to 50 characters and followed by " : 3".
        /// </summary>
        internal void PrintColorMapping()
        {
            List<string> keys = colorMapping.Keys.ToList();
            keys.Sort();
            foreach (string key in keys)
            {
                User_Handler.WriteLine($"{key,-50} : {colorMapping[key]}");
            }
        }

        /// <summary>
        /// Colours every block reference that passes the filters. A block whose attribute value is
        /// in the mapping gets that colour, and any other block, including one with a blank value,
        /// gets colour index 7. Unlike the scan, errors here are written out straight away instead
        /// of being collected.
        /// </summary>
        internal void ExecuteColorMapping()
        {
            // Both guards stop keyword-only runs: after RESET, or after a FILE import that failed,
            // the mapping is empty and nothing is recoloured.
            if (string.IsNullOrWhiteSpace(UserString)) return;
            if (colorMapping.Count == 0) return;

            Database database = HostApplicationServices.WorkingDatabase;


            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in modelSpace)
                {
                    try
                    {
                        if (Layer_Handler.IsLayerLocked(id))
                        {
                            continue;
                        }

                        BlockReference blockRef = transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (blockRef == null)
                        {
                            continue;
                        }

                        BlockTableRecord blockDef = transaction.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                        if (blockDef == null)
                        {
                            continue;
                        }
                        if (blockDef.IsFromExternalReference)
                        {
                            continue;
                        }
                        blockRef.UpgradeOpen();

                        // The value is trimmed and upper-cased below so that it matches keys
                        // stored in the same form.
                        var attributeValue = Block_Handler.GetAttribute(id, UserString);
                        if (string.IsNullOrWhiteSpace(attributeValue))
                        {
                            blockRef.Color = Color.FromColorIndex(ColorMethod.ByAci, 7);
                            continue;
                        }

                        attributeValue = attributeValue.Trim().ToUpper();
                        if (colorMapping.ContainsKey(attributeValue))
                        {
                            // The cast to short cannot overflow, because stored values never
                            // exceed 255.
                            blockRef.Color = Color.FromColorIndex(ColorMethod.ByAci, (short)colorMapping[attributeValue]);
                        }
                        else
                        {
                            blockRef.Color = Color.FromColorIndex(ColorMethod.ByAci, 7);
                        }
                        blockRef.DowngradeOpen();
                    }
                    catch (Exception ex)
                    {
                        User_Handler.WriteLine(ex.Message);
                    }
                }

                transaction.Commit();
            }
        }
    }
}
