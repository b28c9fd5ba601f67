/*
 * Checks NSPreset against real files in a temporary folder made for each test. Constructing a
 * preset for a missing path writes the empty settings document. RenameFile moves the file to match
 * Name, but when the target already exists or the name cannot form a file name, it leaves the
 * file, FileName and Name as they were. xUnit creates a new instance for every test, so each test
 * gets its own folder, and Dispose deletes that folder with its contents.
 */
using System;
using System.IO;
using Xunit;
using ZaldeNix;

namespace NhTests
{
    public class NSPresetTests : IDisposable
    {
        /// <summary>
        /// This is the exact text expected on disk, including the trailing newline, so any change
        /// to how NSPreset writes a new file must still match it.
        /// </summary>
        const string EmptySettings = "<?xml version=\"1.0\" ?><nhBriveriaU7Settings><Settings></Settings></nhBriveriaU7Settings>\n";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "NSPresetTests_" + Guid.NewGuid().ToString("N"));

        public NSPresetTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        string PathOf(string name)
        {
            // A forward slash joins the folder. The .nsx extension does not appear in Name, as the
            // "Rock" test shows.
            return _dir + "/" + name + ".nsx";
        }

        [Fact]
        public void NewPreset_ForAMissingFile_CreatesTheEmptySettingsDocument()
        {
            NSPreset preset = new NSPreset(PathOf("Rock"));

            Assert.Equal("Rock", preset.Name);
            Assert.Equal(EmptySettings, File.ReadAllText(PathOf("Rock")));
        }

        [Fact]
        public void RenameFile_MovesTheFileToTheNewName()
        {
            NSPreset preset = new NSPreset(PathOf("Old"));
            preset.Name = "New";
            preset.RenameFile();

            Assert.False(File.Exists(PathOf("Old")));
            Assert.Equal(EmptySettings, File.ReadAllText(PathOf("New")));
            Assert.Equal(PathOf("New"), preset.FileName);
        }

        [Fact]
        public void RenameFile_OntoAnExistingFile_KeepsItsOwnFileAndName()
        {
            File.WriteAllText(PathOf("Taken"), "kept");
            NSPreset preset = new NSPreset(PathOf("Old"));
            preset.Name = "Taken";
            preset.RenameFile();

            Assert.Equal(EmptySettings, File.ReadAllText(PathOf("Old")));
            Assert.Equal("kept", File.ReadAllText(PathOf("Taken")));
            Assert.Equal(PathOf("Old"), preset.FileName);
            Assert.Equal("Old", preset.Name);
        }

        [Fact]
        public void RenameFile_ToANameThatIsNoFileName_KeepsItsOwnFileAndName()
        {
            NSPreset preset = new NSPreset(PathOf("Old"));
            preset.Name = "AC/DC";
            preset.RenameFile();

            Assert.Equal(EmptySettings, File.ReadAllText(PathOf("Old")));
            Assert.Equal(PathOf("Old"), preset.FileName);
            Assert.Equal("Old", preset.Name);
        }
    }
}
