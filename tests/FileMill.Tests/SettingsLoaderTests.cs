/*
 * Checks Parametrage loading by writing XML at the settings path and awaiting csChargeAsync_p,
 * with Dispose restoring the file after each test. The cases are: the shipped example; the tables
 * built from presets (keys, name patterns, commands, flags, extensions, per-executable links and
 * comments, and the merged tool list); a preset without parallelisationLevel; and a malformed or
 * missing file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using net.obrenor.ParaLine;
using Xunit;

namespace FileMill.Tests
{
    /// <summary>
    /// Writes the settings file at the path the loader computes (beside FileMill.dll) and puts the
    /// shipped example back afterwards.
    /// </summary>
    [Collection("settings file")]
    public sealed class SettingsLoaderTests : IDisposable
    {
        static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(Parametrage).Assembly.Location), StringTable.wa(103528876));
        /// <summary>
        /// xUnit builds a new instance for each test, so each Dispose restores the bytes that were
        /// there before that test.
        /// </summary>
        readonly byte[] shipped = File.Exists(SettingsPath) ? File.ReadAllBytes(SettingsPath) : null;

        public void Dispose()
        {
            if (shipped != null) File.WriteAllBytes(SettingsPath, shipped);
            else File.Delete(SettingsPath);
        }

        static Task<Parametrage> LoadAsync(string xml)
        {
            // A null xml deletes the file, so the loader's missing-file case can be reached.
            if (xml == null) File.Delete(SettingsPath);
            else File.WriteAllText(SettingsPath, xml);
            return Parametrage.csChargeAsync_p();
        }

        [Fact]
        public async Task ShippedExampleLoads()
        {
            // This loads whatever file is in place, which is the shipped example as long as the
            // other tests have restored it.
            Parametrage settings = await Parametrage.csChargeAsync_p();
            Assert.Equal(2, settings.cPresets_a.Length);
            Assert.All(settings.cPresets_a, p => Assert.True(p._ActionParExtensionEntrante_a.Length >= 2));
            Assert.Single(settings.cPresets_a.SelectMany(p => p.cExtensionsExclues_sd.Keys));
            Assert.NotNull(settings.cFrontEndLink_pfe.cUrl_s);
            Assert.Equal("", settings.cRepertoireCible_s);
        }

        [Fact]
        public async Task LoaderFillsPresetTables()
        {
            Parametrage settings = await LoadAsync(@"<settings><presets>
  <preset name='A' parallelisationLevel='2' exclude='.TMP; .bak'><supportedFiles>
    <inputFile extension='.TXT' command='tool.exe -x' output='.out' overwrite='true' link='http://l' console8bits='true'/>
    <inputFile extension='.md' link=''/>
    <inputFile command='other -y' output='.html' comment='c2'/>
  </supportedFiles></preset>
  <preset name='B' parallelisationLevel='0'><supportedFiles>
    <inputFile extension='.csv' command='tool.exe' output='.tsv' comment='c1'/>
  </supportedFiles></preset>
</presets></settings>");
            Preset a = settings.cPresets_a[0];
            // Verifie: missing command/output/extension are taken from the rules before.
            Assert.Equal("tool.exe -x", a.cInputs_a[1].cCommande_s);
            // An empty link attribute gives null rather than an empty string.
            Assert.Null(a.cInputs_a[1].cCommandLineUrl_s);
            // The third input has no extension and takes '.md' from the input before it; keys are
            // lower-cased.
            Assert.Equal(new[] { ".txt", ".md", ".md" }, a._ActionParExtensionEntrante_a.Select(r => r.Key));
            // NamePattern drops the output's leading dot, and the second input inherits 'out' from
            // the first.
            Assert.Equal(new[] { "out", "out", "html" }, a._ActionParExtensionEntrante_a.Select(r => r.Value.NamePattern));
            Assert.Equal(new[] { "tool.exe -x", "tool.exe -x", "other -y" }, a._ActionParExtensionEntrante_a.Select(r => r.Value.Command));
            // Only the first input sets overwrite, and the flag is not inherited by the inputs
            // after it.
            Assert.Equal(new[] { true, false, false }, a._ActionParExtensionEntrante_a.Select(r => r.Value.Overwrite));
            // Kind 1 comes from console8bits on the first input; the others stay 0.
            Assert.Equal(new[] { 1, 0, 0 }, a._ActionParExtensionEntrante_a.Select(r => (int)r.Value.Kind));
            Assert.Equal(new[] { ".html", ".out" }, a.cExtensionsSortie_sd.Keys);
            // The 'exclude' list '.TMP; .bak' is split, trimmed and lower-cased, and the keys
            // enumerate in order.
            Assert.Equal(new[] { ".bak", ".tmp" }, a.cExtensionsExclues_sd.Keys);
            // PathUtils.GetExtension of 'notes.tmp' gives the same lower-case key, so the lookup
            // matches.
            Assert.True(a.cExtensionsExclues_sd.ContainsKey(PathUtils.GetExtension("notes.tmp")));
            // The link is keyed by the executable part of the command, 'tool.exe', without its
            // arguments.
            Assert.Equal("http://l", Assert.Single(a.cUrlParExePath_sd, kv => kv.Key == "tool.exe").Value);
            // Only 'other -y' carries a comment in preset A, since 'c1' belongs to preset B.
            Assert.Equal("c2", Assert.Single(a.cCommentaireParExePath_sd).Value);
            // One tool per executable across both presets: tool.exe has A's link and B's comment.
            Assert.Equal(new[] { "other||c2", "tool.exe|http://l|c1" }, settings.cCommandLineTools_e.Select(t => t.cTexte_s + "|" + t.cUrl_s + "|" + t.Title));
        }

        [Fact]
        public async Task PresetWithoutParallelisationLevelIsASettingsError()
        {
            IOException error = await Assert.ThrowsAsync<IOException>(() => LoadAsync(
                "<settings><presets><preset name='NoLevel'><supportedFiles><inputFile extension='.a' command='c' output='.b'/></supportedFiles></preset></presets></settings>"));
            Assert.Contains("NoLevel", error.Message);
        }

        [Theory]
        [InlineData("<settings><presets>")]
        [InlineData(null)]
        public async Task BadOrMissingFileEndsInIOException(string? xml)
        {
            // ThrowsAnyAsync also accepts types derived from IOException, such as
            // FileNotFoundException.
            await Assert.ThrowsAnyAsync<IOException>(() => LoadAsync(xml));
        }
    }
}
