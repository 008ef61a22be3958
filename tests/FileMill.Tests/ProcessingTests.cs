/*
 * Checks ProgressTracker's byte totals, change callbacks and time estimate, and the per-extension
 * naming rules built from a settings file. The naming test writes its own XML to the settings file
 * beside the assembly. It saves any existing content first and restores or deletes it in finally.
 * It shares the "settings file" collection with the loader tests, so xUnit does not run them at
 * the same time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using net.obrenor.ParaLine;
using Xunit;

namespace FileMill.Tests
{
    public class ProgressTrackerTests
    {
        [Fact]
        public void TotalsDoneBytesAndEstimate()
        {
            int changes = 0;
            Stopwatch outer = Stopwatch.StartNew();
            // The callback counts changes; each AddFound and AddDone call here raises it, so the
            // first three calls leave it at 3.
            ProgressTracker tracker = new ProgressTracker(() => changes++);
            tracker.AddFound(300);
            tracker.AddFound(100);
            Assert.Equal(400, tracker.GetTotalBytes());
            // With no bytes done yet, the estimate is zero.
            Assert.Equal(TimeSpan.Zero, tracker.GetTimeLeft());
            Thread.Sleep(60);
            tracker.AddDone(100);
            TimeSpan estimate = tracker.GetTimeLeft();
            // 100 of 400 bytes took the elapsed time, so 300 more take three times as long.
            Assert.InRange(estimate, TimeSpan.FromMilliseconds(3 * 60), 3 * outer.Elapsed);
            Assert.Equal(100, tracker.GetDoneBytes());
            Assert.Equal(3, changes);
            tracker.AddDone(300);
            // Once done bytes equal found bytes, no time is left.
            Assert.Equal(TimeSpan.Zero, tracker.GetTimeLeft());
        }
    }

    [Collection("settings file")]
    public class FileNamingRuleTests
    {
        [Fact]
        public async Task CreateTargetFromLoadedRules()
        {
            string settings = Path.Combine(Path.GetDirectoryName(typeof(Parametrage).Assembly.Location), "103528876");
            // Any existing file content is kept so that finally can put it back.
            string saved = File.Exists(settings) ? File.ReadAllText(settings) : null;
            string folder = Path.Combine(Path.GetTempPath(), "FileMillProcessing" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The first rule gives its extension in upper case, and the second has no command,
                // so key lower-casing and command inheritance both get checked.
                File.WriteAllText(settings, "<settings><appTitle>t</appTitle><presets><preset name=\"p\" parallelisationLevel=\"1\"><supportedFiles>"
                    + "<inputFile extension=\".TXT\" command=\"tool -q\" output=\".md\"/>"
                    + "<inputFile extension=\".log\" output=\"..bak\" overwrite=\"true\" console8bits=\"true\"/>"
                    + "</supportedFiles></preset></presets></settings>");
                // The rule array of the first and only preset is taken from the loaded settings.
                var rules = (await Parametrage.csChargeAsync_p()).cPresets_a[0]._ActionParExtensionEntrante_a;
                FileInfo text = new FileInfo(Path.Combine(folder, "a.b.TXT"));
                File.WriteAllText(text.FullName, "abc");
                FileInfo log = new FileInfo(Path.Combine(folder, "c.log"));
                File.WriteAllText(log.FullName, "");

                // Cut suffix: the key's length is cut and "." plus the output extension added.
                Assert.Equal(".txt", rules[0].Key);
                // Cutting the key's length off 'a.b.TXT' leaves 'a.b', which gets '.md'; a null
                // folder keeps the target beside the source.
                TokenTemplate target = rules[0].Value.CreateTarget(text, rules[0].Key.Length, null);
                Assert.Equal(text.FullName, target.SourcePath);
                // SourceLength is the file size, 3 for "abc".
                Assert.Equal(3, target.SourceLength);
                Assert.Equal(Path.Combine(folder, "a.b.md"), target.TargetPath);
                // Without console8bits the kind is Utf8, and without overwrite the flag is false.
                Assert.Equal(TokenTemplate.ConsoleEncoding.Utf8, target.Kind);
                Assert.False(target.Overwrite);
                Assert.Equal("tool -q", target.Render(folder, folder));

                // Dot pattern, inherited command, into a target folder.
                string output = Path.Combine(folder, "out");
                target = rules[1].Value.CreateTarget(log, rules[1].Key.Length, output);
                // With the '..bak' pattern the whole name 'c.log' stays and 'bak' is appended,
                // inside the output folder.
                Assert.Equal(Path.Combine(output, "c.logbak"), target.TargetPath);
                Assert.Equal(TokenTemplate.ConsoleEncoding.Oem8Bits, target.Kind);
                Assert.True(target.Overwrite);
                // The second rule had no command of its own, so it renders the first rule's
                // command.
                Assert.Equal("tool -q", target.Render(folder, output));
            }
            finally
            {
                if (saved != null)
                    File.WriteAllText(settings, saved);
                else
                    File.Delete(settings);
                // The temporary folder is removed with its files whether or not the asserts
                // passed.
                Directory.Delete(folder, true);
            }
        }
    }
}
