// Does the host's part on the stand-in of its API: opens a drawing from a text file, runs the plug-in's
// commands as they are typed, and prints the drawing at the end of input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Color_By_Attribute;

namespace Example
{
    /// <summary>
    /// Each line of the drawing file is built into layers, blocks and attributed block references
    /// before any command runs, and the drawing is printed back in the same notation afterwards.
    /// </summary>
    class Program
    {
        // Each line of the drawing: LAYER|BLOCK|TAG=VALUE|TAG=VALUE..., "!LAYER" locked,
        // "@BLOCK" from an external reference, "#" a comment.
        static void Main(string[] args)
        {
            // Built with the default drawing so that layer "0" and the model space record exist;
            // the lookup of BlockTableRecord.ModelSpace below depends on it.
            Database database = new Database(true, true);
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = transaction.GetObject(database.LayerTableId, OpenMode.ForWrite) as LayerTable;
                BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForWrite) as BlockTable;
                BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                // Skips lines that are blank after trimming and lines whose very first character
                // is "#"; a "#" after leading spaces does not mark a comment, and the line is read
                // as a layer name.
                foreach (string line in File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
                {
                    string[] fields = line.Split('|');
                    // TrimStart drops every leading marker, so "!!L" names layer "L"; the markers
                    // only take effect when a name is first seen below.
                    string layerName = fields[0].TrimStart('!'), blockName = fields[1].TrimStart('@');
                    // Has compares names without case, so the first line naming a layer fixes its
                    // lock state: "!A|B" followed by "a|B" leaves layer A locked, and a later "!a"
                    // cannot lock an existing unlocked layer.
                    if (!layerTable.Has(layerName))
                    {
                        var layer = new LayerTableRecord { Name = layerName, IsLocked = fields[0].StartsWith("!") };
                        layerTable.Add(layer);
                        transaction.AddNewlyCreatedDBObject(layer, true);
                    }
                    if (!blockTable.Has(blockName))
                    {
                        var block = new BlockTableRecord { Name = blockName, IsFromExternalReference = fields[1].StartsWith("@") };
                        blockTable.Add(block);
                        transaction.AddNewlyCreatedDBObject(block, true);
                    }

                    // Every reference sits at the origin; the layer and block ids are looked up by
                    // the trimmed names, so they resolve to the records created on this line or an
                    // earlier one.
                    var blockRef = new BlockReference(Point3d.Origin, blockTable[blockName]) { LayerId = layerTable[layerName] };
                    modelSpace.AppendEntity(blockRef);
                    transaction.AddNewlyCreatedDBObject(blockRef, true);
                    foreach (string field in fields.Skip(2))
                    {
                        // Splits at the first "=", so "NOTE=a=b" gives tag NOTE and text "a=b";
                        // the tag keeps its case as written.
                        int equals = field.IndexOf('=');
                        var attribute = new AttributeReference { Tag = field.Substring(0, equals), TextString = field.Substring(equals + 1) };
                        blockRef.AttributeCollection.AppendAttribute(attribute);
                        transaction.AddNewlyCreatedDBObject(attribute, true);
                    }
                }

                transaction.Commit();
            }
            // Must be set before any command runs, since the commands reach the drawing through
            // the current document and the working database. Given no reader, this document's
            // editor reads Console.In, so a command's prompts take the following input lines
            // before the loop reads the next command.
            Application.DocumentManager.MdiActiveDocument = new Document(database);

            // Collects every public method in the plug-in's assembly that carries
            // CommandMethodAttribute, keyed by its global name without case; two commands with the
            // same name make ToDictionary throw.
            var commands = typeof(Commands).Assembly.GetTypes().SelectMany(type => type.GetMethods())
                .Where(method => method.GetCustomAttribute<CommandMethodAttribute>() != null)
                .ToDictionary(method => method.GetCustomAttribute<CommandMethodAttribute>().GlobalName, StringComparer.OrdinalIgnoreCase);
            string command;
            while ((command = Console.In.ReadLine()) != null)
            {
                if (commands.TryGetValue(command.Trim(), out MethodInfo method))
                {
                    // A fresh instance of the declaring class is made for each run of a command,
                    // and the method is called with no arguments.
                    method.Invoke(Activator.CreateInstance(method.DeclaringType), null);
                }
                else
                {
                    // The line is echoed untrimmed, so spaces and case show as typed.
                    Console.Write($"\nUnknown command \"{command}\".");
                }
            }

            Console.WriteLine("\n\nDrawing:");
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Model space yields references in the order they were appended, which is the
                // order of the drawing file's lines.
                foreach (ObjectId id in transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
                {
                    BlockReference blockRef = transaction.GetObject(id, OpenMode.ForRead) as BlockReference;
                    var layer = transaction.GetObject(blockRef.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    var block = transaction.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    var attributes = blockRef.AttributeCollection.Cast<ObjectId>()
                        .Select(attributeId => transaction.GetObject(attributeId, OpenMode.ForRead) as AttributeReference)
                        .Select(attribute => $"{attribute.Tag}={attribute.TextString}");
                    short index = blockRef.Color.ColorIndex;
                    string color = index == 256 ? "ByLayer" : index == 0 ? "ByBlock" : index.ToString();
                    // Pads the layer name to 8 characters, the block name with its "@" restored to
                    // 8 and the attributes to 28, left aligned; longer text is not cut and pushes
                    // the later columns right.
                    Console.WriteLine($"{layer.Name,-8} {(block.IsFromExternalReference ? "@" : "") + block.Name,-8} {string.Join(" ", attributes),-28} colour {color}");
                }
                // Layers print in table order, layer "0" of the default drawing first, so the
                // output shows whether each layer ended locked.
                foreach (ObjectId id in transaction.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable)
                {
                    var layer = transaction.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                    Console.WriteLine($"layer {layer.Name,-8} {(layer.IsLocked ? "locked" : "unlocked")}");
                }
                transaction.Commit();
            }
        }
    }
}
