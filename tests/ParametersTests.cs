/*
 * Round-trips a Parameters object through XmlSerializer in memory. It checks that the fields the
 * settings switches change come back intact: window position, opacity, size, active preset, games
 * linked to presets and enhancer states.
 */
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using NhSMConfig;
using Xunit;

namespace NhTests
{
    public class ParametersTests
    {
        [Fact]
        public void SettingsFile_KeepsWhatTheSwitchesChange()
        {
            Parameters param = new Parameters();
            param.PresetManager = new PresetManager();
            param.GamesManager = new GamesManager();
            param.Position = new Point(0.25, 0.4);
            param.Opacity = 0.5;
            param.Size = 0.3f;
            param.GamesManager.AddGame("game.exe").PresetID = 3;
            param.ActivePresetID = 3;
            param.PresetManager.Preset1.Enhancer1.State = false;
            // The two enhancers are set to opposite states, so a field that always read back as
            // one constant would fail one of the asserts below.
            param.PresetManager.Preset1.Enhancer2.State = true;

            // As App.SerializeToXML writes the file and App.DeserializeFromXML reads it back.
            XmlSerializer serializer = new XmlSerializer(typeof(Parameters));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, param);
            Parameters read = (Parameters)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(new Point(0.25, 0.4), read.Position);
            Assert.Equal(0.5, read.Opacity);
            Assert.Equal(0.3f, read.Size);
            Assert.Equal(3, read.ActivePresetID);
            Game game = Assert.Single(read.GamesManager.ListOfGame);
            Assert.Equal("game.exe", game.Name);
            Assert.Equal(3, game.PresetID);
            PresetManager presets = read.PresetManager;
            // The preset IDs and Preset2.Enhancer3 are never set above. Their values, IDs 1 to 4
            // and a null enhancer, must either survive the round trip or be rebuilt when the XML
            // is read back.
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { presets.Preset1.ID, presets.Preset2.ID, presets.Preset3.ID, presets.Preset4.ID });
            Assert.Null(presets.Preset2.Enhancer3);
            Assert.False(presets.Preset1.Enhancer1.State);
            Assert.True(presets.Preset1.Enhancer2.State);
        }
    }
}
