/*
 * Checks, from the output and exit code of a separate host process, when the DaylightSlope library
 * builds, reuses or rejects its proxy library. The constructor lays out a per-case tree: the host
 * and a copy of the proxy template in one folder, the library in another. Start runs the host
 * against that tree, and WriteTemplate changes the template's text and timestamp between runs.
 * Dispose deletes the tree.
 */
namespace Subassembly.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    /// <summary>
    /// Each case starts the stand-in host as its own process, since the static constructor runs
    /// once a process: the host and its template in one fresh folder, the library in another.
    /// </summary>
    public class DaylightSlopeTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each case, so each case gets its own folder, and no proxy
        /// built by one case is seen by another.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private readonly string _template;

        private readonly string _proxy;

        private readonly string _original;

        public DaylightSlopeTests()
        {
            var build = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(_root, "host"));
            Directory.CreateDirectory(Path.Combine(_root, "lib"));
            File.Copy(Path.Combine(build, "Host.exe"), Path.Combine(_root, "host", "Host.exe"));
            File.Copy(Path.Combine(build, "DaylightSlope.dll"), Path.Combine(_root, "lib", "DaylightSlope.dll"));
            _template = Path.Combine(_root, "host", "ProxyDllTemplate.tpl");
            // The file name's prefix is the same id that each expected output line carries.
            _proxy = Path.Combine(_root, "lib", "cbadf1a1ed4b4bbcac57b140bd0ab795_Proxy.dll");
            // The unchanged text is kept so cases can restore it or derive edited templates from
            // it.
            _original = File.ReadAllText(Path.Combine(build, "ProxyDllTemplate.tpl"));
            File.WriteAllText(_template, _original);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string Start(bool succeeds)
        {
            // Both relative paths resolve against WorkingDirectory, which is _root.
            var info = new ProcessStartInfo("mono", "host/Host.exe lib/DaylightSlope.dll")
            {
                WorkingDirectory = _root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                // Stderr is read asynchronously while stdout is read to its end, so a full stderr
                // pipe can't stall the child while stdout is awaited.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                // The combined output is the failure message, so an unexpected exit code shows
                // what the process printed.
                Assert.True(succeeds == (process.ExitCode == 0), output);
                return output;
            }
        }

        private void WriteTemplate(string text, DateTime written)
        {
            File.WriteAllText(_template, text);
            // The timestamp is set after the write, because writing the file would otherwise reset
            // it to now.
            File.SetLastWriteTime(_template, written);
        }

        [Fact]
        public void FirstUseCompilesBesideTheLibraryAndForwardsEachCall()
        {
            // Trim drops the final newline, leaving one entry per host call.
            var lines = Start(true).Trim().Split('\n');

            Assert.Equal(new[]
            {
                "DaylightSlope GetLogicalNames cbadf1a1ed4b4bbcac57b140bd0ab795 11.0.635.0",
                "DaylightSlope GetInputParameters cbadf1a1ed4b4bbcac57b140bd0ab795 11.0.635.0",
                "DaylightSlope GetOutputParameters cbadf1a1ed4b4bbcac57b140bd0ab795 11.0.635.0",
                "DaylightSlope Draw cbadf1a1ed4b4bbcac57b140bd0ab795 11.0.635.0",
            }, lines);
            Assert.True(File.Exists(_proxy));
            // The proxy must land beside the library, not beside the host or template.
            Assert.False(File.Exists(Path.Combine(_root, "host", Path.GetFileName(_proxy))));
        }

        [Fact]
        public void TheProxyLibraryIsRebuiltOnlyFromANewerTemplate()
        {
            Start(true);
            var changed = _original.Replace("%Version_Proxy%", "changed");

            // A template an hour older than the proxy is ignored, even though its text differs.
            WriteTemplate(changed, File.GetLastWriteTime(_proxy).AddHours(-1));
            Assert.DoesNotContain("changed", Start(true));

            // An hour newer forces a rebuild, so the edited version text appears in the output.
            WriteTemplate(changed, File.GetLastWriteTime(_proxy).AddHours(1));
            Assert.Contains("Draw cbadf1a1ed4b4bbcac57b140bd0ab795 changed", Start(true));

            // Once a proxy exists, it is reused even without a template.
            File.Delete(_template);
            Assert.Contains("Draw cbadf1a1ed4b4bbcac57b140bd0ab795 changed", Start(true));
        }

        [Fact]
        public void FailuresNameTheirCause()
        {
            File.Delete(_template);
            Assert.Contains("ProxyDllTemplate.tpl", Start(false));

            File.WriteAllText(_template, _original);
            Start(true);

            // An unclosed class fails compilation, and no partial proxy may remain.
            WriteTemplate(_original + "class X {", DateTime.Now.AddHours(1));
            Assert.Contains("error CS", Start(false));
            Assert.False(File.Exists(_proxy));

            File.WriteAllText(_template, _original);
            Start(true);

            // Renaming the class lets compilation succeed but leaves the expected type missing at
            // load time.
            WriteTemplate(_original.Replace("class %SubassemblyClassName_Proxy%", "class Other"), DateTime.Now.AddHours(1));
            Assert.Contains("TypeLoadException", Start(false));
        }
    }
}
