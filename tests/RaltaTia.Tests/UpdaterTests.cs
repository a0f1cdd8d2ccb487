/*
 * Tests the launcher's update flow by calling the form's members by name. The flow covers signed
 * manifest checks, launcher self-update, bootstrap unpacking, choosing changed files, downloading
 * into staging, and applying with rollback and path guards. Each test starts a FileServer whose
 * Files dictionary maps request paths to bytes; Count reports how many times a path was requested,
 * so tests assert both the resulting disk state and which downloads happened. Install seeds the
 * game folder before NewForm builds the form. Downloads land in the staging folder under
 * .quavolio-update, and ApplyUpdates consumes them from there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace RaltaTia.Tests
{
    public class UpdaterTests : InstallTest
    {
        /// <summary>
        /// Download steps write here before ApplyUpdates moves files into place; the failure tests
        /// check that nothing stays here afterwards.
        /// </summary>
        static readonly string Staging = Local(".quavolio-update/staging");
        static readonly byte[] Alpha = Bytes("alpha"), Bravo = Bytes("bravo"), Charlie = Bytes("charlie");

        /// <summary>
        /// Pairs a zip entry path with its content; a path ending in a slash with an empty array
        /// makes a directory entry, as in the first-install test.
        /// </summary>
        static Tuple<string, byte[]> Item(string path, byte[] data) { return Tuple.Create(path, data); }

        [Fact]
        public void TheCheckRefusesAManifestNotSignedByTheMaker()
        {
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                // The manifest is well formed with an empty file list, so only the signature can
                // make the check fail.
                var manifest = Bytes("{\"schema\":1,\"baseUrl\":\"" + server.Url("files/") + "\",\"launchExe\":\"" + GameExe + "\",\"files\":[]}");
                server.Files["manifest.json"] = manifest;
                // The key is generated on the spot, so the signature is valid base64 and a real
                // RSA signature, but from a key other than the one the form verifies against.
                using (var rsa = new RSACryptoServiceProvider(3072))
                    server.Files["manifest.sig"] = Bytes(Convert.ToBase64String(rsa.SignData(manifest, "SHA256")) + "\r\n");
                // One check fetches the signature exactly once and then leaves the form showing
                // the blocked state and its three messages.
                Call(form, "CheckAndUpdateAsync", false);
                Assert.Equal(1, server.Count("manifest.sig"));
                Assert.NotNull(Find(form, "Launcher bloqueado"));
                Assert.NotNull(Find(form, "A assinatura do manifesto não é válida. Atualização bloqueada. Use VERIFICAR / REPARAR para tentar novamente."));
                Assert.NotNull(Find(form, "●  ATUALIZAÇÃO NÃO VALIDADA"));
                // Calling FetchManifestAsync directly exposes the CryptographicException behind
                // those messages.
                Assert.Throws<CryptographicException>(() => Call(form, "FetchManifestAsync"));
                // A signature that is not base64 is told apart from a wrong one: it raises
                // InvalidDataException mentioning "formato inválido" instead.
                server.Files["manifest.sig"] = Bytes("not base64!");
                Assert.Contains("formato inválido", Assert.Throws<InvalidDataException>(() => Call(form, "FetchManifestAsync")).Message);
            }
        }

        [Fact]
        public void ANewerLauncherIsCheckedWrittenAndHandedToTheReplaceScript()
        {
            var exe = Bytes("new launcher");
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                server.Files["RaltaTia.exe"] = exe;
                // Size and sha256 match the served bytes exactly, so only the version decides
                // whether the self-update proceeds.
                var manifest = Manifest(new { launcher = new { version = "1.0.23", url = server.Url("RaltaTia.exe"), size = exe.Length, sha256 = Sha(exe) } });
                Assert.True((bool)Call(form, "TrySelfUpdateAsync", manifest));
                Assert.Equal(exe, File.ReadAllBytes(Local(".quavolio-update/RaltaTia.new.exe")));
                string script = Local(".quavolio-update/replace-launcher.cmd");
                Assert.Contains("copy /Y \"" + Local(".quavolio-update/RaltaTia.new.exe") + "\"", File.ReadAllText(script));
                // Runs reads the arguments logged by the cmd.exe in Bin, showing the replace
                // script was started once through "/c".
                Assert.Equal(new[] { "/c " + script }, Runs(Path.Combine(Bin, "cmd.exe.log")));
                // Pumping pending messages lets the form finish closing after it hands off to the
                // script.
                Application.DoEvents();
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void SelfUpdateRefusesBadDownloadsAndOldLaunchers()
        {
            var exe = Bytes("new launcher");
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                server.Files["RaltaTia.exe"] = exe;
                // Builds a manifest whose minLauncherVersion and launcher.version are the same
                // string, so one value drives both the self-update and the minimum checks.
                Func<string, long, string, UpdateManifest> launcher = (version, size, sha256) => Manifest(new { minLauncherVersion = version, launcher = new { version, url = server.Url("RaltaTia.exe"), size, sha256 } });
                // 1.0.9 is refused even though "1.0.9" sorts after "1.0.22" as text, which shows
                // versions are compared numerically. Neither this call nor the unparsable one
                // downloads anything.
                Assert.False((bool)Call(form, "TrySelfUpdateAsync", launcher("1.0.9", exe.Length, Sha(exe))));
                Assert.False((bool)Call(form, "TrySelfUpdateAsync", launcher("not a version", exe.Length, Sha(exe))));
                Assert.Equal(0, server.Count("RaltaTia.exe"));
                // A size one byte too large fails with InvalidDataException, while a wrong hash
                // fails with CryptographicException; neither failure writes the replace script.
                Assert.Throws<InvalidDataException>(() => Call(form, "TrySelfUpdateAsync", launcher("1.0.23", exe.Length + 1, Sha(exe))));
                Assert.Throws<CryptographicException>(() => Call(form, "TrySelfUpdateAsync", launcher("1.0.23", exe.Length, Sha(Alpha))));
                Assert.False(File.Exists(Local(".quavolio-update/replace-launcher.cmd")));
                // Together these bound the running launcher: it meets 1.0.22 but not 1.0.23. An
                // unparsable minimum is treated as satisfied.
                Assert.False((bool)Call(form, "MinimumLauncherSatisfied", launcher("1.0.23", 0, "")));
                Assert.True((bool)Call(form, "MinimumLauncherSatisfied", launcher("1.0.22", 0, "")));
                Assert.True((bool)Call(form, "MinimumLauncherSatisfied", launcher("not a version", 0, "")));
            }
        }

        /// <summary>
        /// Every file URL is under the server's files/ prefix; bootstrap and delete stay null
        /// unless a test passes them.
        /// </summary>
        static UpdateManifest Release(FileServer server, string release, object files, object bootstrap = null, object delete = null)
        {
            return Manifest(new { schema = 1, releaseVersion = release, baseUrl = server.Url("files/"), launchExe = GameExe, files, bootstrap, delete });
        }

        [Fact]
        public void FirstInstallUnpacksTheBootstrapAndFetchesOnlyMissingOrBadFiles()
        {
            // The zip holds a correct a.dat and a wrong b.dat, and has no c.dat.
            var zip = Zip(Item("data/", new byte[0]), Item("data/a.dat", Alpha), Item("data/b.dat", Bytes("tampered")));
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                server.Files["bootstrap.zip"] = zip; server.Files["files/data/b.dat"] = Bravo; server.Files["files/data/c.dat"] = Charlie;
                var manifest = Release(server, "2.0", new[] { Entry("data/a.dat", Alpha), Entry("data/b.dat", Bravo), Entry("data/c.dat", Charlie) },
                    new { url = server.Url("bootstrap.zip"), size = zip.Length, sha256 = Sha(zip) });
                Call(form, "DownloadBootstrapAsync", manifest);
                Call(form, "ApplyUpdates", manifest, manifest.files);
                Assert.Equal(new[] { "alpha", "bravo", "charlie" }, new[] { "a", "b", "c" }.Select(n => File.ReadAllText(Local("data/" + n + ".dat"))));
                // The counts 0, 1, 1 show that a.dat came from the bootstrap, b.dat was fetched
                // again because its hash was wrong, and the missing c.dat was fetched. No separate
                // DownloadUpdatesAsync call is made.
                Assert.Equal(new[] { 0, 1, 1 }, new[] { "a", "b", "c" }.Select(n => server.Count("files/data/" + n + ".dat")));
                Assert.Equal("2.0", File.ReadAllText(Local(".quavolio-version")));
            }
        }

        [Fact]
        public void TheBootstrapIsRefusedWhenItsHashIsWrongOrAnEntryLeavesStaging()
        {
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                // Each call replaces the served zip with a one-entry archive; when rightHash is
                // false the manifest carries Alpha's hash, so the zip's own hash cannot match.
                Func<string, bool, UpdateManifest> bootstrap = (entry, rightHash) =>
                {
                    var zip = server.Files["bootstrap.zip"] = Zip(Item(entry, Alpha));
                    return Release(server, "2.0", new[] { Entry("data/a.dat", Alpha) }, new { url = server.Url("bootstrap.zip"), size = zip.Length, sha256 = rightHash ? Sha(zip) : Sha(Alpha) });
                };
                Assert.Throws<CryptographicException>(() => Call(form, "DownloadBootstrapAsync", bootstrap("data/a.dat", false)));
                // "../escaped.dat" would resolve into .quavolio-update beside staging. The entry
                // is rejected, and the checks below prove nothing was written there or left in
                // staging from the first call.
                Assert.Throws<InvalidDataException>(() => Call(form, "DownloadBootstrapAsync", bootstrap("../escaped.dat", true)));
                Assert.False(File.Exists(Local(".quavolio-update/escaped.dat")));
                Assert.False(File.Exists(Path.Combine(Staging, "data/a.dat")));
            }
        }

        [Fact]
        public void UpdateFetchesAndAppliesOnlyChangedFilesAndTheDeleteList()
        {
            // The old b.dat differs in size from the new content, and old.dat is on the delete
            // list. The delete list also names gone.dat, which never existed, and deleting it
            // raises no error.
            Install("data/a.dat", "alpha"); Install("data/b.dat", "bravo, old and longer"); Install("data/old.dat", "old");
            File.WriteAllText(Local(".quavolio-version"), "1.0");
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                server.Files["files/data/b.dat"] = Bravo; server.Files["files/data/my c.dat"] = Charlie;
                var manifest = Release(server, "1.1", new[] { Entry("data/a.dat", Alpha), Entry("data/b.dat", Bravo), Entry("data/my c.dat", Charlie) }, delete: new[] { "data/old.dat", "data/gone.dat" });
                // With the quick check, a.dat matches and is skipped, so only b.dat and the path
                // containing a space are downloaded.
                var changed = (List<ManifestFile>)Call(form, "FindChangedFiles", manifest, false);
                Assert.Equal(new[] { "data/b.dat", "data/my c.dat" }, changed.Select(f => f.path));
                Call(form, "DownloadUpdatesAsync", manifest, changed);
                Call(form, "ApplyUpdates", manifest, changed);
                Assert.Equal("bravo", File.ReadAllText(Local("data/b.dat")));
                Assert.Equal("charlie", File.ReadAllText(Local("data/my c.dat")));
                Assert.False(File.Exists(Local("data/old.dat")));
                Assert.Equal(0, server.Count("files/data/a.dat"));
                Assert.Equal("1.1", File.ReadAllText(Local(".quavolio-version")));
                // The replaced b.dat's previous content is kept under backup-latest.
                Assert.Equal("bravo, old and longer", File.ReadAllText(Local(".quavolio-update/backup-latest/data/b.dat")));
            }
        }

        [Fact]
        public void AFailedApplyRollsBackEveryEarlierStep()
        {
            Install("data/a.dat", "old alpha"); Install("data/old.dat", "old");
            // Staging is pre-filled as if the downloads had finished, so this test exercises only
            // ApplyUpdates.
            Install(".quavolio-update/staging/data/a.dat", "alpha"); Install(".quavolio-update/staging/data/new.dat", "bravo");
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                // "cache/x" on the delete list is refused as protected after earlier steps may
                // have run. The asserts below show every change is undone: a.dat restored, old.dat
                // back, new.dat gone, no version marker, staging removed.
                var manifest = Release(server, "1.1", new[] { Entry("data/a.dat", Alpha), Entry("data/new.dat", Bravo) }, delete: new[] { "data/old.dat", "cache/x" });
                Assert.Contains("protegido", Assert.Throws<InvalidDataException>(() => Call(form, "ApplyUpdates", manifest, manifest.files)).Message);
                Assert.Equal("old alpha", File.ReadAllText(Local("data/a.dat")));
                Assert.Equal("old", File.ReadAllText(Local("data/old.dat")));
                Assert.False(File.Exists(Local("data/new.dat")));
                Assert.False(File.Exists(Local(".quavolio-version")));
                Assert.False(Directory.Exists(Staging));
            }
        }

        [Fact]
        public void RepairFindsASameSizeAlteredFileThatTheQuickCheckTrusts()
        {
            // "alphA" has the same length as "alpha", so a size check alone passes while the hash
            // differs.
            Install("data/a.dat", "alphA");
            File.WriteAllText(Local(".quavolio-version"), "1.0");
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                var manifest = Release(server, "1.0", new[] { Entry("data/a.dat", Alpha) });
                // The quick check finds nothing because the version marker matches and the size
                // agrees; the full check (true) hashes the file and finds it.
                Assert.Empty((List<ManifestFile>)Call(form, "FindChangedFiles", manifest, false));
                Assert.Single((List<ManifestFile>)Call(form, "FindChangedFiles", manifest, true));
            }
        }

        [Fact]
        public void ARepairThatFailsAlsoShowsAMessageBox()
        {
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                string caption = null;
                // A background task closes the expected message box and returns its caption. The
                // server serves no manifest, so the repair fails after one request.
                var closer = Task.Run(() => caption = CloseMessageBox());
                Click(Find(form, "VERIFICAR / REPARAR"));
                // Waits until the box has been closed and the form has cleared _busy, so the
                // asserts do not race the async repair.
                Pump(() => closer.IsCompleted && !Field<bool>(form, "_busy"));
                Assert.Equal("RaltaTia", caption);
                Assert.Equal(1, server.Count("manifest.json"));
            }
        }

        [Fact]
        public void TheGameIsSeenRunningByItsProcessName()
        {
            using (var form = NewForm())
            {
                Assert.False((bool)Call(form, "GameIsRunning"));
                // A copy of /bin/sleep under the game's file name runs for 10 seconds, giving a
                // process whose name matches the game executable.
                File.Copy("/bin/sleep", Local(GameExe));
                using (var game = Process.Start(Local(GameExe), "10"))
                {
                    Assert.True((bool)Call(form, "GameIsRunning"));
                    game.Kill();
                }
            }
        }

        [Fact]
        public void TheQuickCheckHashesCriticalFilesAndEveryFileWithoutAMatchingMarker()
        {
            Install("data/a.dat", "alphA");
            File.WriteAllText(Local(".quavolio-version"), "1.0");
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                // Marking the entry critical makes the quick check hash it despite a matching
                // marker and size. The second call changes the release to 1.1 against marker 1.0,
                // which also forces hashing.
                Assert.Single((List<ManifestFile>)Call(form, "FindChangedFiles", Release(server, "1.0", new[] { Entry("data/a.dat", Alpha, true) }), false));
                Assert.Single((List<ManifestFile>)Call(form, "FindChangedFiles", Release(server, "1.1", new[] { Entry("data/a.dat", Alpha) }), false));
            }
        }

        /// <summary>
        /// The cases are an empty path, a parent escape, a dot segment, a rooted path, an alternate
        /// data stream, a cache folder, the client options file and the launcher itself.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("../outside.dat")]
        [InlineData("data/./a.dat")]
        [InlineData("/etc/passwd")]
        [InlineData("data/a.dat:stream")]
        [InlineData("Cache/x.dat")]
        [InlineData("conf/clientoptions.json")]
        [InlineData("RaltaTia.exe")]
        public void ManifestPathsOutsideTheInstallOrOnProtectedFilesAreRefused(string path)
        {
            using (var form = NewForm())
                Assert.Throws<InvalidDataException>(() => Call(form, "SafeLocalPath", path));
        }

        [Fact]
        public void TransportPackagesNeedSixteenUsefulFilesAFairSizeAndNoOverlap()
        {
            // Each file is padded to 1000 bytes, so a 16-file set carries 16000 bytes.
            Func<string, int, Tuple<string, byte[]>[]> files = (name, count) => Enumerable.Range(0, count).Select(i => Item("data/" + name + i + ".dat", Bytes((name + " payload " + i).PadRight(1000, '.')))).ToArray();
            Tuple<string, byte[]>[] useful = files("p", 16), few = files("r", 15), large = files("s", 16);
            var zip = Zip(useful);
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                server.Files["useful.zip"] = zip;
                // These packages declare the hash of their own name rather than of any zip, so
                // they would fail verification if downloaded; the test shows they are skipped
                // before any request.
                Func<string, Tuple<string, byte[]>[], long, object> package = (name, content, size) => new { url = server.Url(name), size, sha256 = Sha(Bytes(name)), files = content.ToDictionary(f => f.Item1, f => Sha(f.Item2)) };
                var packages = new[] { new { url = server.Url("useful.zip"), size = (long)zip.Length, sha256 = Sha(zip), files = useful.ToDictionary(f => f.Item1, f => Sha(f.Item2)) },
                    package("overlap.zip", useful, zip.Length), package("few.zip", few, 10), package("large.zip", large, large.Sum(f => f.Item2.Length) * 2 + 1) };
                var manifest = Manifest(new { schema = 1, packages, files = useful.Concat(few).Concat(large).Select(f => Entry(f.Item1, f.Item2)) });
                // Only useful.zip is requested, once, and all 16 of its files land in staging.
                Assert.True((bool)Call(form, "TryTransportPackagesAsync", manifest, manifest.files, Staging));
                Assert.Equal(new[] { 1, 0, 0, 0 }, new[] { "useful.zip", "overlap.zip", "few.zip", "large.zip" }.Select(server.Count));
                Assert.All(useful, f => Assert.Equal(f.Item2, File.ReadAllBytes(Path.Combine(Staging, f.Item1))));
            }
        }

        [Fact]
        public void TheBulkZipIsUsedFromSixHundredFiftyFiles()
        {
            var items = Enumerable.Range(0, 650).Select(i => Item("data/f" + i + ".dat", Bytes(("file " + i).PadRight(100, '.')))).ToArray();
            var zip = Zip(items);
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                server.Files["bootstrap.zip"] = zip;
                var manifest = Release(server, "2.0", items.Select(f => Entry(f.Item1, f.Item2)), new { url = server.Url("bootstrap.zip"), size = zip.Length, sha256 = Sha(zip) });
                // With 649 needed files the bulk zip is not requested. With all 650 it is fetched
                // once and every file lands in staging/data.
                Call(form, "TryBulkDownloadAsync", manifest, manifest.files.Take(649).ToList(), Staging);
                Assert.Equal(0, server.Count("bootstrap.zip"));
                Call(form, "TryBulkDownloadAsync", manifest, manifest.files, Staging);
                Assert.Equal(1, server.Count("bootstrap.zip"));
                Assert.Equal(650, Directory.GetFiles(Path.Combine(Staging, "data")).Length);
            }
        }

        [Fact]
        public void AFileIsTriedThreeTimesBeforeTheUpdateFails()
        {
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                // The served bytes never match Alpha's hash, so each attempt fails verification.
                // After three requests DownloadUpdatesAsync throws IOException and leaves no copy
                // in staging.
                server.Files["files/data/a.dat"] = Bytes("wrong");
                var manifest = Release(server, "1.1", new[] { Entry("data/a.dat", Alpha) });
                Assert.Throws<IOException>(() => Call(form, "DownloadUpdatesAsync", manifest, manifest.files));
                Assert.Equal(3, server.Count("files/data/a.dat"));
                Assert.False(File.Exists(Path.Combine(Staging, "data/a.dat")));
            }
        }
    }
}
