/*
 * Builds a fresh drawing for each test, since xUnit makes a new instance per test, with six block
 * references in model space, then drives the colour command through Run with scripted command-line
 * answers. Each test checks the resulting colour indices through Colors, the legend lines the
 * command prints, which Line rebuilds, and the remembered tag that Saved reads back from the user
 * settings. RunWithFile adds a mapping file on disk and answers the file prompt with its path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Color_By_Attribute;
using Color_By_Attribute.Properties;
using Xunit;

// One class, so the tests that share the current document and the user settings run one at a time.
public class CommandTests
{
    readonly Database database = new Database(true, true);
    readonly LayerTableRecord lockedLayer = new LayerTableRecord { Name = "LOCKED", IsLocked = true };
    /// <summary>
    /// Kept in creation order, so the array from Colors lines up with the six rows built in the
    /// constructor.
    /// </summary>
    readonly List<BlockReference> blocks = new List<BlockReference>();

    // Model space, all colour 3: TYPE pump, valve, " Pump ", a block without TYPE, pump from an
    // external reference, and tank on a locked layer.
    public CommandTests()
    {
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
            var layerTable = (LayerTable)transaction.GetObject(database.LayerTableId, OpenMode.ForWrite);
            var blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForWrite);
            var modelSpace = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);
            ObjectId layer0 = layerTable["0"], locked = layerTable.Add(lockedLayer);
            ObjectId block = blockTable.Add(new BlockTableRecord { Name = "PUMP" });
            ObjectId xref = blockTable.Add(new BlockTableRecord { Name = "SITE", IsFromExternalReference = true });
            foreach (var (layer, definition, tag, value) in new[] { (layer0, block, "TYPE", "pump"), (layer0, block, "TYPE", "valve"),
                (layer0, block, "TYPE", " Pump "), (layer0, block, "SIZE", "10"), (layer0, xref, "TYPE", "pump"), (locked, block, "TYPE", "tank") })
            {
                // Index 3 by colour number marks a block the command left alone, as opposed to 256
                // after a reset.
                var blockRef = new BlockReference(Point3d.Origin, definition) { LayerId = layer, Color = Color.FromColorIndex(ColorMethod.ByAci, 3) };
                modelSpace.AppendEntity(blockRef);
                blockRef.AttributeCollection.AppendAttribute(new AttributeReference { Tag = tag, TextString = value });
                blocks.Add(blockRef);
            }
            transaction.Commit();
        }
    }

    /// <summary>
    /// Stores the remembered tag first, then swaps in a current document whose editor reads the
    /// input string, so each "\n" answers one prompt and the end of the string reads as a cancel.
    /// </summary>
    string Run(string rememberedName, string input)
    {
        Settings.Default.attribute_value = rememberedName;
        var output = new StringWriter();
        Application.DocumentManager.MdiActiveDocument = new Document(database, new StringReader(input), output);
        new Commands().cmd_attcolor();
        return output.ToString();
    }

    /// <summary>
    /// By default "FILE\n" answers the first prompt, and the temporary file's path answers the file
    /// prompt that follows.
    /// </summary>
    string RunWithFile(string contents, string input = "FILE\n")
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, contents);
        return Run("", input + path + "\n");
    }

    short[] Colors() => blocks.Select(b => b.Color.ColorIndex).ToArray();

    /// <summary>
    /// Line("PUMP", 2) gives a newline, "PUMP" padded with spaces to 50 characters, then " : 2".
    /// </summary>
    static string Line(string key, int index) => "\n" + key.PadRight(50) + " : " + index;

    static string Saved()
    {
        // Reload rereads the stored settings, so the value returned is what was saved and not just
        // what was set in memory.
        Settings.Default.Reload();
        return Settings.Default.attribute_value;
    }

    [Fact]
    public void Tag_colours_values_by_first_appearance_and_locks_layers_again()
    {
        string output = Run("", "type\n");

        // Expected: pump and " Pump " share 2, valve gets 4, tank gets 6 despite its locked layer,
        // the block without TYPE gets 7, and the external-reference block keeps 3.
        Assert.Equal(new short[] { 2, 4, 2, 7, 3, 6 }, Colors());
        Assert.EndsWith(Line("PUMP", 2) + Line("TANK", 6) + Line("VALVE", 4), output);
        Assert.True(lockedLayer.IsLocked);
    }

    [Fact]
    public void File_colours_by_its_mapping_and_remembers_its_tag()
    {
        // The file's first line names the tag, and spaces around a value and its index do not stop
        // a match; tank has no mapping and gets 7.
        string output = RunWithFile("TYPE\n pump : 5\nvalve:9\n", "file\n");

        Assert.Equal(new short[] { 5, 9, 5, 7, 3, 7 }, Colors());
        Assert.EndsWith(Line("PUMP", 5) + Line("VALVE", 9), output);
        Assert.Equal("TYPE", Saved());
    }

    [Fact]
    public void Reset_sets_by_layer_in_any_case()
    {
        Run("", "reSet\n");

        // Every block goes to 256 except the one from an external reference, which keeps 3.
        Assert.Equal(new short[] { 256, 256, 256, 256, 3, 256 }, Colors());
    }

    [Fact]
    public void Typed_tag_is_remembered_and_taken_by_enter_but_keywords_are_not()
    {
        Run("", "type\n");
        Assert.Equal("type", Saved());

        Run("", "RESET\n");
        Assert.Equal("type", Saved());

        // Enter alone takes the remembered tag, which the prompt shows, and colours exactly as
        // typing it would.
        string output = Run(Saved(), "\n");
        Assert.Contains("User String : type", output);
        Assert.Equal(new short[] { 2, 4, 2, 7, 3, 6 }, Colors());
    }

    [Fact]
    public void Mapping_file_skips_bad_lines_and_a_later_line_overrides()
    {
        // "pump:1:2", "valve:0", "tank:256" and "valve" are all passed over, and the later
        // "pump:6" wins over "pump:5", so valve and tank stay unmapped at 7 and the pumps get 6.
        string output = RunWithFile("TYPE\npump:1:2\nvalve:0\ntank:256\nvalve\npump:5\npump:6\n");

        Assert.Equal(new short[] { 6, 7, 6, 7, 3, 7 }, Colors());
        Assert.EndsWith(Line("PUMP", 6), output);
    }

    [Theory]
    [InlineData("TYPE-1\npump:5\n", "Invalid Attribute : TYPE-1")]
    [InlineData(null, "Error reading color configuration file")]
    public void Refused_or_missing_mapping_file_changes_nothing(string contents, string message)
    {
        // With no contents, a path that does not exist is given instead of a file.
        string output = contents == null ? Run("", "FILE\n/no/such/file\n") : RunWithFile(contents);

        Assert.Contains(message, output);
        Assert.All(Colors(), index => Assert.Equal(3, index));
    }

    [Theory]
    [InlineData("\n", "Program exited by user (empty string).")]
    [InlineData("", "Program exited by user.")]
    [InlineData("FILE\n", "Error selecting files.")]
    public void Empty_or_cancelled_answer_ends_the_command(string input, string message)
    {
        // "\n" answers the first prompt with an empty string, "" ends input at the first prompt,
        // and "FILE\n" ends input at the file prompt.
        string output = Run("", input);

        Assert.Contains(message, output);
        Assert.All(Colors(), index => Assert.Equal(3, index));
    }
}
