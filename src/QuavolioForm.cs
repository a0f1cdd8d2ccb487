/*
 * A borderless WinForms launcher window that downloads a signed update manifest, checks it against
 * an embedded RSA public key, and brings the local installation in line with it before enabling
 * the play button. CheckAndUpdateAsync drives the flow: fetch and verify the manifest, possibly
 * replace the launcher itself, then either install from a bootstrap zip on a first run or diff
 * files with FindChangedFiles. Changed files then go through DownloadUpdatesAsync into a staging
 * folder, and ApplyUpdates copies them into place with a backup for rollback. Manifest paths pass
 * through SafeLocalPath, and downloads are checked for size and SHA-256 before use. Progress
 * reaches the UI through SetUi and a shared TransferMeter that a 250 ms timer samples, while _busy
 * and _clientVerified gate the buttons.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Threading.Tasks;

namespace RaltaTia
{
    /// <summary>
    /// The window owns all update state: _busy stops a second CheckAndUpdateAsync from starting
    /// while one runs, and _clientVerified, set only through SetVerificationState, must be true
    /// before Play can be enabled or LaunchGame will start anything.
    /// </summary>
    public sealed class QuavolioForm : Form
    {
        /// <summary>
        /// Sent in the User-Agent and compared with manifest versions through System.Version. If it
        /// stopped parsing, IsVersionNewer would return false, so no self-update happens, and
        /// MinimumLauncherSatisfied would return true.
        /// </summary>
        const string LauncherVersion = "1.0.22";
        /// <summary>
        /// Public half of the manifest signing key, loaded by VerifyManifestSignature. Replacing it
        /// means every manifest.sig must be produced with the matching private key, or every update
        /// check fails with a CryptographicException.
        /// </summary>
        const string PublicKeyXml = "<RSAKeyValue><Modulus>vPUlt6Ez2Nv3ElAN1rBjY2uJBi2J/NKDCRJR0C4KceWijoxRupeJ4al0DIUAOumsa5zxUnn4LqCTv7ss2RSRXMJDqUYtKIsWyZIgBAuLLYFRYalE+m1CeMCw2kjmbOpTSSDeU9c4eDmfFVAMdPF04sHhrIxMoPadhqfPPX9YLZtaYSPeKZv/h5NZz2/HSgPXLrzKpxhl0aSeJ2dP3+ZPQ8aMVa68crEPm9r5nK+KJ5vT1EEiOgm8ODbjSXa9UX5Zp+2zaE5VGuEIcnMvM6lcoEMWl9xVvGEl8YJUikaWJjW/+fDFs9HYq7YsxYKQBY1wOJj/kSU4SxgdiVSi+qgbDjDwPssvqaQn03/+FELZihzL7CwymGEmtT7YEaEVahjauIMrU0Igl2lglmjABGlT8BRNefkAnSP4ycWNISrfQ8V0KurDu+8he72EcW7rZHYmtADH+Zl93z/+iJf3wvNL38UYGDoEAmrqKIr/e67brerU9Qm4yn4KEodGpO373nZV</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// _root has no trailing separator, which SafeLocalPath relies on when it appends exactly
        /// one separator for its containment check. _manifest is assigned by CheckAndUpdateAsync
        /// and read later by GetLaunchPath.
        /// </summary>
        readonly string _root; readonly string _configPath; LauncherConfig _config; UpdateManifest _manifest; bool _busy; Point _dragOrigin;
        /// <summary>
        /// _banterActive is switched on by StartBanterSession and off by FinishBanterSession; while
        /// it is off the banter timer's tick does nothing even if the timer is still running.
        /// </summary>
        readonly TibiaBanter _banter; readonly Timer _banterTimer; bool _banterActive; string _banterLine = "";

        Label _status, _detail, _version, _serverBadge; GoldProgressBar _progress; Button _play, _repair, _website, _folder;
        Label _readyText,_percentage,_transferLabel,_tip;
        /// <summary>
        /// _meter is written from several download worker tasks at once (Record, ResetItem, Retry)
        /// and read on the UI thread by RenderTransfer through Snapshot.
        /// </summary>
        QuavolioHero _hero; Button _bannerPause; readonly TransferMeter _meter = new TransferMeter();
        /// <summary>
        /// Query suffixes appended to websiteUrl. Their order matches the hero slides built in
        /// BuildUi (hero, guild, spells art), so the explore button can index this array with
        /// _hero.Slide, while the feature cards use the same links in reverse order.
        /// </summary>
        Timer _presentationTimer; Timer _bannerTimer; bool _bannerPaused; bool _clientVerified; readonly string[] _bannerLinks = {
            "?subtopic=quavolio&action=wiki_novidades","?subtopic=guilds","?subtopic=quavolio&action=wiki"};

        /// <summary>
        /// The public constructor runs the update check on Shown; the internal overload with false
        /// builds the same window without contacting the update server.
        /// </summary>
        public QuavolioForm() : this(true) { }
        internal QuavolioForm(bool runUpdater)
        {
            // BaseDirectory normally ends with a separator; trimming it lets SafeLocalPath form
            // "_root + separator" without a doubled separator, so its prefix test matches.
            _root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            _configPath = Path.Combine(_root, "launcher.config.json");
            _banter = new TibiaBanter(_root);
            // A new banter line every 12 seconds once a session has started.
            _banterTimer = new Timer { Interval = 12000 };
            _banterTimer.Tick += delegate {
                // The line is held back while the status text reads as an error or restore, so the
                // tip row does not change under a failure message.
                if (!_banterActive || IsBanterBlockingStatus(_status.Text)) return;
                _banterLine = _banter.Next(); if (_tip != null) _tip.Text = _banterLine; };
            Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
            ShowIcon = true;
            Text = "Quavolio Returns • Launcher"; ClientSize = new Size(1180, 760);
            AutoScaleMode = AutoScaleMode.Dpi; MinimumSize = new Size(1000, 700); MaximumSize = new Size(1600, 1000);
            FormBorderStyle = FormBorderStyle.None; StartPosition = FormStartPosition.CenterScreen;
            // The requested size is capped to the working area of the monitor under the cursor
            // minus 16 px, but never below MinimumSize. For a 1366×728 working area: width
            // min(1180, 1350) = 1180, height min(760, 712) = 712, and max(700, 712) keeps 712.
            var work = Screen.FromPoint(Cursor.Position).WorkingArea;
            ClientSize = new Size(Math.Max(MinimumSize.Width, Math.Min(ClientSize.Width, work.Width - 16)),
                Math.Max(MinimumSize.Height, Math.Min(ClientSize.Height, work.Height - 16)));
            BackColor = Color.FromArgb(4, 14, 28); Font = new Font("Segoe UI", 9F); DoubleBuffered = true;
            LoadConfiguration();
            BuildUi();
            // The check waits for Shown so every control exists and the window handle is created,
            // which the BeginInvoke calls in SetUi and the other UI helpers need.
            if (runUpdater) Shown += async delegate { StartBanterSession(); await CheckAndUpdateAsync(false); };
        }

        /// <summary>
        /// Reads launcher.config.json beside the executable, or builds defaults when it is absent.
        /// Any failure here, such as bad JSON, a missing URL or a non-HTTPS URL, throws out of the
        /// constructor, so the window is never created.
        /// </summary>
        void LoadConfiguration()
        {
            if (File.Exists(_configPath))
            {
                var raw = File.ReadAllText(_configPath, Encoding.UTF8);
                _config = new JavaScriptSerializer().Deserialize<LauncherConfig>(raw);
            }
            else _config = new LauncherConfig
            {
                manifestUrl = "https://game-portal.example/launcher/manifest.json",
                signatureUrl = "https://game-portal.example/launcher/manifest.sig",
                websiteUrl = "https://game-portal.example/", supportUrl = "https://game-portal.example/?subtopic=faq", allowHttpLocalhost = false
            };
            // A file containing "null" deserializes to a null object, which this check turns into
            // the same error as missing URLs.
            if (_config == null || string.IsNullOrWhiteSpace(_config.manifestUrl) || string.IsNullOrWhiteSpace(_config.signatureUrl))
                throw new InvalidDataException("Configuração do launcher inválida.");
            // One specific stored support link is rewritten to the other, so a config file holding
            // the first value still opens the second page.
            if (_config.supportUrl == "https://game-portal.example/?subtopic=support") _config.supportUrl = "https://game-portal.example/?subtopic=faq";
            // Validation runs after _config is assigned because ValidateRemoteUrl reads
            // _config.allowHttpLocalhost to decide whether a loopback HTTP address is accepted.
            ValidateRemoteUrl(_config.manifestUrl); ValidateRemoteUrl(_config.signatureUrl);
        }

        /// <summary>
        /// Image.FromFile keeps the file open for the image's lifetime; copying into a new Bitmap
        /// and disposing the original releases the file. Returns null when the file does not exist.
        /// </summary>
        Image LoadImageCopy(string path)
        {
            if (!File.Exists(path)) return null;
            using (var img = Image.FromFile(path)) return new Bitmap(img);
        }

        Button MakeButton(string text, Color back, Color fore)
        {
            // A colour counts as gold when red > 120, green > 70 and blue < 80. The play colour
            // (192,139,43) passes; the navigation colour (16,34,39) does not, so those buttons get
            // the blue-grey accent.
            bool gold = back.R > 120 && back.G > 70 && back.B < 80;
            var button = new QuavolioButton
            {
                Text = text, BaseColor = back, HoverColor = Color.FromArgb(Math.Min(255, back.R + 18), Math.Min(255, back.G + 18), Math.Min(255, back.B + 18)),
                AccentColor = gold ? Color.FromArgb(229, 190, 94) : Color.FromArgb(88,117,145), GoldMode = gold, ForeColor = fore, Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold)
            };
            return button;
        }
        Panel MakeChip(string text, int width, Color accent)
        {
            // The border reuses the accent colour at alpha 70, a faint outline in the chip's text
            // colour.
            var p = new PremiumPanel { Size = new Size(width, 30), TopColor = Color.FromArgb(13,33,55), BottomColor = Color.FromArgb(8,24,42), BorderColor = Color.FromArgb(70,accent), CornerRadius = 7 };
            var l = new Label { Dock = DockStyle.Fill, Text = text, TextAlign = ContentAlignment.MiddleCenter, ForeColor = accent, Font = new Font("Segoe UI Semibold", 7.8F, FontStyle.Bold), BackColor = Color.Transparent };
            p.Controls.Add(l); return p;
        }
        Label MakeLabel(string text, float size, Color color, FontStyle style) { return new Label { AutoSize = true, Text = text, ForeColor = color, Font = new Font("Segoe UI", size, style), BackColor = Color.Transparent }; }
        void BeginDrag(object sender, MouseEventArgs e) { if (e.Button == MouseButtons.Left) _dragOrigin = e.Location; }
        /// <summary>
        /// Both handlers are on the title bar, which moves with the form, so the mouse position
        /// stays relative to the press point and adding its offset drags the window by exactly the
        /// pointer's movement.
        /// </summary>
        void DragWindow(object sender, MouseEventArgs e) { if (e.Button != MouseButtons.Left) return; Left += e.X - _dragOrigin.X; Top += e.Y - _dragOrigin.Y; }

        /// <summary>
        /// Safe to call from worker threads: off the UI thread it queues itself with BeginInvoke
        /// and returns at once, so the labels update later, in call order. Progress is clamped to
        /// 0–100 for both the bar and the percentage text.
        /// </summary>
        void SetUi(string status, string detail, int progress)
        {
            if (InvokeRequired) { BeginInvoke(new Action<string,string,int>(SetUi), status, detail, progress); return; }
            _status.Text = status; _detail.Text = detail;
            if (progress == 100 && _transferLabel != null) _transferLabel.Text = "Arquivos conferidos. Tudo pronto para sua aventura.";
            // An error status overrides the completion text set just above, so a failing status
            // never shows the "all ready" line.
            if (IsBanterBlockingStatus(status) && _transferLabel != null) _transferLabel.Text = "Verifique a conexão e tente novamente antes de iniciar o jogo.";
            if (_percentage != null) _percentage.Text = Math.Max(0, Math.Min(100, progress)) + "%";
            _progress.Value = Math.Max(0, Math.Min(100, progress));
        }
        /// <summary>
        /// Matches lowercase Portuguese keywords by substring. For example "Falha na atualização"
        /// hits "falha", "Launcher bloqueado" hits "bloquead", and "Não foi possível verificar
        /// updates" hits "possível". A status without any of them, such as "Conectando...", returns
        /// false.
        /// </summary>
        static bool IsBanterBlockingStatus(string status)
        {
            if (string.IsNullOrEmpty(status)) return false;
            var s = status.ToLowerInvariant();
            return s.Contains("falha") || s.Contains("erro") || s.Contains("bloquead") || s.Contains("alerta") || s.Contains("possível") || s.Contains("possivel") || s.Contains("restaurando arquivos");
        }
        /// <summary>
        /// Returns at once if a session is running, so repeated calls from download code do not
        /// restart the timer or skip a line.
        /// </summary>
        void StartBanterSession()
        {
            if (_banterActive) return;
            _banterActive = true;
            _banterLine = _banter.Next(); if (_tip != null) _tip.Text = _banterLine;
            _banterTimer.Start();
        }
        /// <summary>
        /// Marshals to the UI thread, then chooses the detail text by whether the meter currently
        /// has an active transfer.
        /// </summary>
        void ShowDownloadBanter(string status, int progress)
        {
            if (InvokeRequired) { BeginInvoke(new Action<string,int>(ShowDownloadBanter), status, progress); return; }
            StartBanterSession();
            SetUi(status, _meter.Snapshot().Active ? "Recebendo arquivos do Quavolio. Confira o andamento abaixo." : "Conferindo os arquivos necessários para jogar.", progress);
        }
        void StopDownloadBanter()
        {
        }

        /// <summary>
        /// Stops rotating lines but leaves the last one in the tip label; StartBanterSession can
        /// begin a new session later.
        /// </summary>
        void FinishBanterSession()
        {
            if (InvokeRequired) { BeginInvoke(new Action(FinishBanterSession)); return; }
            _banterTimer.Stop();
            _banterActive = false;
        }

        /// <summary>
        /// Only the integrity flag changes state: it becomes _clientVerified, which SetBusy,
        /// LaunchGame and the finally block of CheckAndUpdateAsync require before Play works, and
        /// it picks the ready label's text and colour.
        /// </summary>
        void SetVerificationState(bool integrity, bool clientOk, bool patchUsed, bool rollbackReady)
        {
            if (InvokeRequired) { BeginInvoke(new Action<bool,bool,bool,bool>(SetVerificationState), integrity, clientOk, patchUsed, rollbackReady); return; }
            _clientVerified = integrity;
            if (_readyText != null)
            {
                _readyText.Text = integrity ? "PRONTO PARA JOGAR" : "VERIFICAÇÃO PENDENTE";
                _readyText.ForeColor = integrity ? Color.FromArgb(107,210,154) : Color.FromArgb(111,139,164);
            }
        }
        /// <summary>
        /// True when backup-latest, the folder ApplyUpdates fills, holds at least one file at any
        /// depth; any file-system error yields false.
        /// </summary>
        bool HasRollbackSnapshot()
        {
            try
            {
                var backup = Path.Combine(_root, ".quavolio-update", "backup-latest");
                return Directory.Exists(backup) && Directory.EnumerateFiles(backup, "*", SearchOption.AllDirectories).Any();
            }
            catch { return false; }
        }
        /// <summary>
        /// Play is enabled only when idle, verified and the launch executable exists; the repair
        /// button follows the busy flag, while website and folder stay enabled.
        /// </summary>
        void SetBusy(bool busy)
        {
            _busy = busy;
            if (InvokeRequired) { BeginInvoke(new Action<bool>(SetBusy), busy); return; }
            _repair.Enabled = !busy; _website.Enabled = true; _folder.Enabled = true;
            _play.Enabled = !busy && _clientVerified && File.Exists(GetLaunchPath());
        }

        void ValidateRemoteUrl(string raw)
        {
            Uri uri;
            if (!Uri.TryCreate(raw, UriKind.Absolute, out uri)) throw new InvalidDataException("URL inválida no launcher.");
            if (uri.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) return;
            bool local = uri.Host.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) || uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || uri.Host.Equals("[::1]", StringComparison.OrdinalIgnoreCase);
            if (uri.Scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) && local && _config != null && _config.allowHttpLocalhost) return;
            throw new InvalidDataException("O launcher exige HTTPS fora do ambiente local.");
        }

        /// <summary>
        /// Each call uses its own WebClient with the launcher's User-Agent and returns the whole
        /// response in memory, so it suits the small manifest, signature and launcher files.
        /// </summary>
        async Task<byte[]> DownloadBytesAsync(string url)
        {
            ValidateRemoteUrl(url);
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.UserAgent] = "RaltaTia/" + LauncherVersion;
                return await client.DownloadDataTaskAsync(new Uri(url));
            }
        }

        /// <summary>
        /// RSACryptoServiceProvider.VerifyData with a hash OID checks a PKCS#1 v1.5 signature over
        /// the SHA-256 of the exact bytes given.
        /// </summary>
        bool VerifyManifestSignature(byte[] manifestBytes, byte[] signature)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PublicKeyXml);
                return rsa.VerifyData(manifestBytes, CryptoConfig.MapNameToOID("SHA256"), signature);
            }
        }

        async Task<UpdateManifest> FetchManifestAsync()
        {
            // Sets TLS 1.2 process-wide before the first request, so all later WebClient downloads
            // use it too.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            SetUi("Conectando...", "Buscando manifesto assinado do Quavolio.", 2);
            byte[] manifestBytes = await DownloadBytesAsync(_config.manifestUrl);
            byte[] signature = await DownloadBytesAsync(_config.signatureUrl);
            byte[] sig;
            // The signature file holds base64 text; trimming allows a trailing newline or spaces
            // around it.
            try { sig = Convert.FromBase64String(Encoding.UTF8.GetString(signature).Trim()); }
            catch { throw new InvalidDataException("Assinatura do manifesto está em formato inválido."); }
            // Verification runs on the raw downloaded bytes before any parsing, so even a
            // whitespace change in the manifest makes it fail.
            if (!VerifyManifestSignature(manifestBytes, sig))
                throw new CryptographicException("A assinatura do manifesto não é válida. Atualização bloqueada.");
            string manifestText = Encoding.UTF8.GetString(manifestBytes);
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var manifest = serializer.Deserialize<UpdateManifest>(manifestText);
            // The only accepted schema is 1, and files, baseUrl and launchExe must be present;
            // releaseVersion, bootstrap, packages and delete may be missing.
            if (manifest == null || manifest.schema != 1 || manifest.files == null || string.IsNullOrWhiteSpace(manifest.baseUrl) || string.IsNullOrWhiteSpace(manifest.launchExe))
                throw new InvalidDataException("Manifesto de atualização inválido.");
            ValidateRemoteUrl(manifest.baseUrl);
            return manifest;
        }

        /// <summary>
        /// Compares numerically per component, so "1.0.22" is newer than "1.0.3". If either string
        /// fails to parse the answer is false.
        /// </summary>
        bool IsVersionNewer(string remote, string current)
        {
            Version r, c; return Version.TryParse(remote, out r) && Version.TryParse(current, out c) && r > c;
        }

        /// <summary>
        /// Returns true only after a replacement script has been started and the window asked to
        /// close; the caller must stop then. Returns false without downloading when no launcher
        /// entry exists or its version is not newer.
        /// </summary>
        async Task<bool> TrySelfUpdateAsync(UpdateManifest manifest)
        {
            if (manifest.launcher == null || !IsVersionNewer(manifest.launcher.version, LauncherVersion)) return false;
            ValidateRemoteUrl(manifest.launcher.url);
            byte[] data;
            try { ShowDownloadBanter("Atualizando launcher " + manifest.launcher.version + "...", 8); data = await DownloadBytesAsync(manifest.launcher.url); }
            finally { StopDownloadBanter(); }
            // The size check runs before writing and hashing, so a truncated download fails early.
            if (data.LongLength != manifest.launcher.size) throw new InvalidDataException("Tamanho inválido do novo launcher.");
            string updateDir = Path.Combine(_root, ".quavolio-update"); Directory.CreateDirectory(updateDir);
            string tempExe = Path.Combine(updateDir, "RaltaTia.new.exe"); File.WriteAllBytes(tempExe, data);
            // The new executable is written under .quavolio-update first and only hashed there;
            // the running executable is untouched until the script runs.
            if (!HashMatches(tempExe, manifest.launcher.sha256)) throw new CryptographicException("SHA-256 inválido no novo launcher.");
            string exePath = Application.ExecutablePath; string script = Path.Combine(updateDir, "replace-launcher.cmd");
            int pid = Process.GetCurrentProcess().Id;
            string nl = Environment.NewLine;
            // Paths are embedded inside a batch file, where % starts a variable, so each % is
            // doubled to stay literal; quoting covers spaces.
            string exeArg = exePath.Replace("%", "%%"), tempArg = tempExe.Replace("%", "%%");
            // The script polls: find succeeds (errorlevel 0) while tasklist still lists this PID,
            // so it pings loopback twice (about one second) and loops. Once the launcher has
            // exited it copies the new file over the old one, starts it, and deletes the temp file
            // and itself (%~f0 is the script's own full path).
            string cmd = "@echo off" + nl +
                         "setlocal" + nl +
                         ":wait" + nl +
                         "tasklist /FI \"PID eq " + pid + "\" 2>NUL | find \"" + pid + "\" >NUL" + nl +
                         "if not errorlevel 1 (" + nl +
                         "  ping 127.0.0.1 -n 2 >NUL" + nl +
                         "  goto wait" + nl +
                         ")" + nl +
                         "copy /Y \"" + tempArg + "\" \"" + exeArg + "\" >NUL" + nl +
                         "start \"\" \"" + exeArg + "\"" + nl +
                         "del /Q \"" + tempArg + "\" >NUL 2>&1" + nl +
                         "del /Q \"%~f0\" >NUL 2>&1" + nl;
            // ASCII encoding keeps cmd.exe from reading a byte-order mark as part of the first
            // command.
            File.WriteAllText(script, cmd, Encoding.ASCII);
            var psi = new ProcessStartInfo();
            psi.FileName = "cmd.exe";
            psi.Arguments = "/c \"" + script + "\"";
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            Process.Start(psi);
            SetUi("Reiniciando launcher...", "Nova versão validada e pronta para substituir a atual.", 100);
            // Close is queued with BeginInvoke so it runs after the current await continuation;
            // the process exit is what releases the script's wait loop.
            BeginInvoke(new Action(Close));
            return true;
        }

        /// <summary>
        /// An empty, missing or unparseable minimum version is treated as satisfied; only a
        /// parseable minimum above LauncherVersion blocks the update.
        /// </summary>
        bool MinimumLauncherSatisfied(UpdateManifest manifest)
        {
            if (string.IsNullOrWhiteSpace(manifest.minLauncherVersion)) return true;
            Version min, current;
            return !Version.TryParse(manifest.minLauncherVersion, out min) || !Version.TryParse(LauncherVersion, out current) || current >= min;
        }

        /// <summary>
        /// Paths the manifest may never write or delete. Separators become '/', leading slashes are
        /// dropped and the comparison ignores case, so "\CACHE\x.bin" and "cache/x.bin" are both
        /// protected, while "conf/other.json" is not.
        /// </summary>
        bool IsProtectedRelativePath(string relative)
        {
            relative = (relative ?? "").Replace(Path.DirectorySeparatorChar, '/').TrimStart('/');
            string[] prefixes = { "cache/", "characterdata/", "crashdump/", "log/", "minimap/", "screenshots/", "NVIDIA Corporation/", "launcher-assets/", ".quavolio-update/" };
            foreach (var p in prefixes) if (relative.StartsWith(p, StringComparison.OrdinalIgnoreCase)) return true;
            string[] names = { "RaltaTia.exe", "launcher.config.json", ".quavolio-version", "conf/clientoptions.json" };
            return names.Any(p => relative.Equals(p, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Turns a manifest-relative path into a full path under _root or throws. Rejected: empty
        /// strings, rooted paths, any colon, "." or ".." segments, results outside _root, and
        /// protected paths. For example "../x", "C:/x" and "log/a.txt" all throw; "data/a.dat"
        /// returns _root\data\a.dat.
        /// </summary>
        string SafeLocalPath(string relative)
        {
            if (string.IsNullOrWhiteSpace(relative)) throw new InvalidDataException("Caminho vazio no manifesto.");
            string normalized = relative.Replace('/', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(normalized) || normalized.IndexOf(':') >= 0) throw new InvalidDataException("Caminho absoluto bloqueado: " + relative);
            var parts = normalized.Split(Path.DirectorySeparatorChar);
            if (parts.Any(p => p == ".." || p == ".")) throw new InvalidDataException("Traversal de caminho bloqueado: " + relative);
            string full = Path.GetFullPath(Path.Combine(_root, normalized));
            // The trailing separator stops a sibling folder whose name starts with the root's name
            // from passing the prefix test.
            string rootPrefix = _root + Path.DirectorySeparatorChar;
            if (!full.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Arquivo fora da instalação bloqueado: " + relative);
            if (IsProtectedRelativePath(relative)) throw new InvalidDataException("Manifesto tentou alterar arquivo protegido: " + relative);
            return full;
        }

        /// <summary>
        /// Produces 64 lowercase hex characters without dashes, the form HashMatches compares
        /// against; the file is opened read-only and shared for reading.
        /// </summary>
        string ComputeSha256(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// A blank expected hash is a mismatch, so a manifest entry without a hash never validates;
        /// otherwise the comparison trims it and ignores case.
        /// </summary>
        bool HashMatches(string path, string expected)
        {
            return !string.IsNullOrWhiteSpace(expected) && ComputeSha256(path).Equals(expected.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A missing file or a size different from the manifest counts as changed without hashing.
        /// A size match is hashed only on a forced repair, when .quavolio-version differs from
        /// releaseVersion, or for critical entries. SafeLocalPath runs on every entry, so one bad
        /// path aborts the whole check.
        /// </summary>
        List<ManifestFile> FindChangedFiles(UpdateManifest manifest, bool forceFull)
        {
            var result = new List<ManifestFile>();
            // Comparação rápida: o SHA-256 só é calculado em reparo completo, quando a versão local difere do release
            // ou para arquivos críticos; arquivos ausentes ou de tamanho diferente já contam como alterados.
            string versionMarker = Path.Combine(_root, ".quavolio-version");
            // The quick path relies on .quavolio-version equalling releaseVersion. A null release
            // compares as the empty string, and a missing marker forces hashing of every file
            // whose size matches.
            bool markerMatches = File.Exists(versionMarker) && File.ReadAllText(versionMarker).Trim().Equals(manifest.releaseVersion ?? "", StringComparison.OrdinalIgnoreCase);
            // At least 1 so the progress division is safe for an empty file list.
            int total = Math.Max(1, manifest.files.Count);
            for (int i = 0; i < manifest.files.Count; i++)
            {
                var item = manifest.files[i];
                string local = SafeLocalPath(item.path); bool changed = false;
                if (!File.Exists(local)) changed = true;
                else
                {
                    var info = new FileInfo(local);
                    if (info.Length != item.size) changed = true;
                    else if (forceFull || !markerMatches || item.critical) changed = !HashMatches(local, item.sha256);
                }
                if (changed) result.Add(item);
                // Reports every 25 files and on the last one, mapping progress into 5–35: with
                // 1000 files, i = 499 gives 5 + 500 × 30 / 1000 = 20.
                if (i % 25 == 0 || i == manifest.files.Count - 1)
                    SetUi(forceFull || !markerMatches ? "Verificando integridade..." : "Verificação rápida...", "Analisando arquivos " + (i + 1) + " / " + total + ".", 5 + (int)((i + 1) * 30.0 / total));
            }
            return result;
        }

        /// <summary>
        /// Escapes each segment on its own and rejoins with '/', so "data/my file.dat" becomes
        /// "data/my%20file.dat" without escaping the slashes.
        /// </summary>
        string EncodeRelativeUrl(string relative)
        {
            string normalized = relative.Replace(Path.DirectorySeparatorChar, '/');
            return string.Join("/", normalized.Split('/').Select(Uri.EscapeDataString).ToArray());
        }

        /// <summary>
        /// Looks for a process whose name matches the game executable without its extension; if the
        /// query fails it reports not running.
        /// </summary>
        bool GameIsRunning()
        {
            try { return Process.GetProcessesByName("Quavolio Returns").Length > 0; } catch { return false; }
        }

        /// <summary>
        /// First-install path: clears staging, downloads bootstrap.zip, checks size and hash, and
        /// extracts it into staging. It then checks each manifest file there and refetches bad ones
        /// through DownloadUpdatesAsync, which writes to the same staging folder. Nothing is
        /// installed here; ApplyUpdates copies from staging afterwards.
        /// </summary>
        async Task DownloadBootstrapAsync(UpdateManifest manifest)
        {
            if (manifest.bootstrap == null || string.IsNullOrWhiteSpace(manifest.bootstrap.url)) throw new InvalidDataException("Pacote inicial não está configurado.");
            ValidateRemoteUrl(manifest.bootstrap.url);
            string updateDir = Path.Combine(_root, ".quavolio-update"), staging = Path.Combine(updateDir, "staging");
            string zip = Path.Combine(updateDir, "bootstrap.zip");
            // Limpa somente a preparação temporária; launcher.config.json, userdata, conf e caches pertencem ao jogador.
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
            // Creating staging already creates its parent, so the second call only confirms the
            // update folder exists.
            Directory.CreateDirectory(staging); Directory.CreateDirectory(updateDir);
            if (File.Exists(zip)) File.Delete(zip);
            try
            {
                ShowDownloadBanter("Instalação rápida...", 8);
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.UserAgent] = "RaltaTia/" + LauncherVersion;
                    BeginTransfer(manifest.bootstrap.size, "Pacote inicial");
                    WireDownload(client, "bootstrap", manifest.bootstrap.size);
                    await client.DownloadFileTaskAsync(new Uri(manifest.bootstrap.url), zip);
                    // Records the final file length in case the last progress event did not report
                    // every byte, then ends the meter.
                    _meter.Record("bootstrap", new FileInfo(zip).Length); _meter.End();
                }
            }
            finally { StopDownloadBanter(); }
            FileInfo zipInfo = new FileInfo(zip);
            // Both checks run before extraction, so entries are only read from an archive that
            // matches the manifest.
            if (zipInfo.Length != manifest.bootstrap.size) throw new InvalidDataException("Tamanho inválido do pacote inicial.");
            if (!HashMatches(zip, manifest.bootstrap.sha256)) throw new CryptographicException("SHA-256 inválido no pacote inicial.");
            SetUi("Instalação rápida...", "Extraindo pacote validado.", 72);
            using (var archive = ZipFile.OpenRead(zip))
            {
                // Same containment idea as SafeLocalPath, but against the staging folder, so no
                // entry can be written outside it.
                string stagingRoot = Path.GetFullPath(staging) + Path.DirectorySeparatorChar;
                foreach (var entry in archive.Entries)
                {
                    if (string.IsNullOrEmpty(entry.FullName)) continue;
                    string relative = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                    if (Path.IsPathRooted(relative) || relative.IndexOf(':') >= 0) throw new InvalidDataException("Caminho absoluto bloqueado no pacote.");
                    var parts = relative.Split(Path.DirectorySeparatorChar);
                    if (parts.Any(part => part == ".." || part == ".")) throw new InvalidDataException("Traversal bloqueado no pacote.");
                    string target = Path.GetFullPath(Path.Combine(staging, relative));
                    if (!target.StartsWith(stagingRoot, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Arquivo fora do staging bloqueado.");
                    // Entries whose names end in a slash are directories; others get their parent
                    // created and are overwritten if already there.
                    if (entry.FullName.EndsWith("/", StringComparison.Ordinal) || entry.FullName.EndsWith("\\", StringComparison.Ordinal)) Directory.CreateDirectory(target);
                    else { Directory.CreateDirectory(Path.GetDirectoryName(target)); entry.ExtractToFile(target, true); }
                }
            }
            SetUi("Instalação rápida...", "Validando arquivos extraídos.", 78);
            int total = Math.Max(1, manifest.files.Count);
            var invalid = new List<ManifestFile>();
            for (int i = 0; i < manifest.files.Count; i++)
            {
                var item = manifest.files[i];
                string local = Path.Combine(staging, item.path.Replace('/', Path.DirectorySeparatorChar));
                bool valid = File.Exists(local);
                if (valid) { FileInfo info = new FileInfo(local); valid = info.Length == item.size && HashMatches(local, item.sha256); }
                if (!valid) invalid.Add(item);
                // Validation progress runs 78–84, reported every 50 files and on the last one.
                if (i % 50 == 0 || i == manifest.files.Count - 1)
                    SetUi("Instalação rápida...", "Validando " + (i + 1) + " / " + total + ".", 78 + (int)((i + 1) * 6.0 / total));
            }
            if (invalid.Count > 0)
            {
                SetUi("Reparando pacote inicial...", invalid.Count + " arquivo(s) ausente(s) ou inválido(s). Baixando somente o necessário.", 84);
                // Only the invalid entries are passed, and DownloadUpdatesAsync skips any already
                // valid in staging, so just the broken files are fetched.
                await DownloadUpdatesAsync(manifest, invalid);
                foreach (var item in invalid)
                {
                    string local = Path.Combine(staging, item.path.Replace('/', Path.DirectorySeparatorChar));
                    // After the repair each formerly invalid file must exist and match its size
                    // and hash, or the bootstrap install fails and the caller falls back to full
                    // per-file download.
                    if (!File.Exists(local)) throw new FileNotFoundException("Falha ao recuperar arquivo do pacote inicial: " + item.path);
                    FileInfo info = new FileInfo(local);
                    if (info.Length != item.size || !HashMatches(local, item.sha256)) throw new CryptographicException("Arquivo recuperado inválido: " + item.path);
                }
                SetUi("Pacote inicial reparado", invalid.Count + " arquivo(s) recuperado(s) com integridade validada.", 84);
            }
            // Reached only on success; when an earlier step throws, bootstrap.zip stays behind,
            // and TryBulkDownloadAsync reuses it if its size and hash still match.
            try { File.Delete(zip); } catch { }
        }

        /// <summary>
        /// Uses the bootstrap zip as a bulk source for large updates. It runs only with at least
        /// 650 changed files whose total size reaches min(64 MiB, bootstrap size / 4): with a 200
        /// MiB bootstrap the bar is 50 MiB, so 700 files totalling 60 MiB qualify. Any error is
        /// shown and swallowed, leaving the rest to per-file downloads.
        /// </summary>
        async Task TryBulkDownloadAsync(UpdateManifest manifest, List<ManifestFile> changed, string staging)
        {
            if (manifest.bootstrap == null || string.IsNullOrWhiteSpace(manifest.bootstrap.url)) return;
            long total = changed.Sum(x => Math.Max(0L, x.size));
            if (changed.Count < 650 || total < Math.Min(64L * 1024L * 1024L, manifest.bootstrap.size / 4))
                return;

            string updateDir = Path.Combine(_root, ".quavolio-update"), zip = Path.Combine(updateDir, "bulk.zip");
            // A leftover bootstrap.zip that still matches the manifest is used in place of a new
            // bulk.zip download.
            bool reuseBootstrap = File.Exists(Path.Combine(updateDir, "bootstrap.zip"))
                && new FileInfo(Path.Combine(updateDir, "bootstrap.zip")).Length == manifest.bootstrap.size
                && HashMatches(Path.Combine(updateDir, "bootstrap.zip"), manifest.bootstrap.sha256);
            if (reuseBootstrap) zip = Path.Combine(updateDir, "bootstrap.zip");
            try
            {
                ValidateRemoteUrl(manifest.bootstrap.url);
                ShowDownloadBanter("Baixando pacote compacto...", 37);
                bool zipReady = File.Exists(zip) && new FileInfo(zip).Length == manifest.bootstrap.size && HashMatches(zip, manifest.bootstrap.sha256);
                if (!zipReady)
                {
                    if (File.Exists(zip)) File.Delete(zip);
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.UserAgent] = "RaltaTia/" + LauncherVersion;
                        BeginTransfer(manifest.bootstrap.size, "Pacote inicial");
                        WireDownload(client, "bootstrap", manifest.bootstrap.size);
                        await client.DownloadFileTaskAsync(new Uri(manifest.bootstrap.url), zip);
                        _meter.Record("bootstrap", new FileInfo(zip).Length); _meter.End();
                    }
                    if (new FileInfo(zip).Length != manifest.bootstrap.size || !HashMatches(zip, manifest.bootstrap.sha256)) throw new CryptographicException("Pacote compacto invalido.");
                }

                // Keys use forward slashes and ignore case. Two manifest paths differing only in
                // case make ToDictionary throw, which the catch below turns into a per-file
                // fallback.
                var expected = changed.ToDictionary(x => x.path.Replace('\\', '/'), x => x, StringComparer.OrdinalIgnoreCase);
                int applied = 0;
                using (var archive = ZipFile.OpenRead(zip))
                    foreach (var entry in archive.Entries)
                    {
                        ManifestFile item;
                        if (!expected.TryGetValue(entry.FullName.Replace('\\', '/'), out item)) continue;
                        // Called only for its checks; a bad or protected path throws and ends the
                        // bulk step.
                        SafeLocalPath(item.path);
                        string target = Path.Combine(staging, item.path.Replace('/', Path.DirectorySeparatorChar));
                        string stagingRoot = Path.GetFullPath(staging).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        if (!Path.GetFullPath(target).StartsWith(stagingRoot, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Caminho invalido no pacote");
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // Extracting to a .bulk-part file and checking size and hash before the
                        // move means the staged target only ever holds verified content; a
                        // mismatching entry is deleted and skipped.
                        string part = target + ".bulk-part";
                        entry.ExtractToFile(part, true);
                        if (new FileInfo(part).Length != item.size || !HashMatches(part, item.sha256)) { File.Delete(part); continue; }
                        if (File.Exists(target)) File.Delete(target);
                        File.Move(part, target);
                        applied++;
                    }
                ShowDownloadBanter("Pacote validado: " + applied + " arquivos", 80);
            }
            catch (Exception ex)
            {
                // Only the exception type name is shown; the caller goes on to download whatever
                // is still missing one file at a time.
                ShowDownloadBanter("Continuando por arquivos: " + ex.GetType().Name, 40);
            }
            finally
            {
                // An already valid bootstrap.zip is kept as a cache; a downloaded bulk.zip is removed.
                try { if (!reuseBootstrap && File.Exists(zip)) File.Delete(zip); } catch { }
            }
        }

        /// <summary>
        /// Picks manifest packages that carry many still-needed files and extracts matching entries
        /// into staging. It returns true whenever the manifest lists any package, even if none was
        /// chosen or all failed, so the caller then skips the bulk zip; files still missing go to
        /// per-file download.
        /// </summary>
        async Task<bool> TryTransportPackagesAsync(UpdateManifest manifest, List<ManifestFile> pending, string staging)
        {
            if (manifest.packages == null || manifest.packages.Count == 0) return false;
            var expected = pending.ToDictionary(x => x.path.Replace('\\', '/'), x => x, StringComparer.OrdinalIgnoreCase);
            // A package entry counts only if its path is pending and its listed hash equals the
            // manifest hash for that path.
            Func<KeyValuePair<string,string>,bool> compatible = p => expected.ContainsKey(p.Key) && expected[p.Key].sha256.Equals(p.Value, StringComparison.OrdinalIgnoreCase);
            Func<string,long> sumSize = p => expected[p].size;
            var covered = new HashSet<string>(StringComparer.OrdinalIgnoreCase); var chosen = new List<TransportPackage>();
            foreach (var pkg in manifest.packages)
            {
                // The hash must be 64 hex characters because it also becomes the cache file name.
                if (pkg == null || pkg.files == null || pkg.size <= 0 || String.IsNullOrEmpty(pkg.sha256) || pkg.sha256.Length != 64 || pkg.sha256.Any(c => !Uri.IsHexDigit(c))) continue;
                var paths = pkg.files.Where(compatible).Select(p => p.Key).ToList();
                long compatibleSize = paths.Sum(sumSize);
                // Packages with fewer than 16 useful files are skipped, and those with fewer than
                // 128 are skipped when more than twice the useful size. Example: 20 useful files
                // totalling 10 MB in a 25 MB package pass, a 21 MB package fails; at 128 files
                // size no longer matters.
                if (paths.Count < 16 || (paths.Count < 128 && pkg.size > compatibleSize * 2)) continue;
                // Chosen greedily in manifest order: a package overlapping any path already
                // covered by an earlier choice is skipped entirely.
                if (!paths.Any(p => covered.Contains(p)))
                {
                    ValidateRemoteUrl(pkg.url);
                    foreach (var p in paths) covered.Add(p);
                    chosen.Add(pkg);
                }
            }
            if (chosen.Count > 0) BeginTransfer(chosen.Sum(p => p.size), "Recebendo pacotes");
            string cache = Path.Combine(_root, ".quavolio-update", "packages"); Directory.CreateDirectory(cache);
            var queue = new ConcurrentQueue<TransportPackage>(chosen); int completed = 0;
            // Up to four workers share one queue, so each package is handled exactly once.
            var tasks = Enumerable.Range(0, Math.Min(4, chosen.Count)).Select(async worker =>
            {
                TransportPackage pkg;
                while (queue.TryDequeue(out pkg))
                {
                    // Named by its hash, so a file already there with the right size and hash is
                    // used without downloading.
                    string local = Path.Combine(cache, pkg.sha256.ToLowerInvariant() + ".zip");
                    try
                    {
                        bool valid = File.Exists(local) && new FileInfo(local).Length == pkg.size && HashMatches(local, pkg.sha256);
                        if (!valid)
                        {
                            using (var client = new WebClient())
                            {
                                client.Headers[HttpRequestHeader.UserAgent] = "RaltaTia/" + LauncherVersion;
                                WireDownload(client, pkg.sha256, pkg.size);
                                await client.DownloadFileTaskAsync(new Uri(pkg.url), local);
                                _meter.Record(pkg.sha256, new FileInfo(local).Length);
                            }
                            if (new FileInfo(local).Length != pkg.size || !HashMatches(local, pkg.sha256)) throw new CryptographicException("Pacote de atualização inválido.");
                        }
                        var needed = new HashSet<string>(pkg.files.Keys, StringComparer.OrdinalIgnoreCase);
                        using (var archive = ZipFile.OpenRead(local))
                            foreach (var entry in archive.Entries)
                            {
                                var name = entry.FullName.Replace('\\', '/');
                                ManifestFile item;
                                if (!needed.Contains(name) || !expected.TryGetValue(name, out item)) continue;
                                // entry.Length is the uncompressed size, checked before extraction
                                // so a mismatching entry is never written.
                                SafeLocalPath(name); if (entry.Length != item.size) continue;
                                var target = Path.Combine(staging, name.Replace('/', Path.DirectorySeparatorChar));
                                Directory.CreateDirectory(Path.GetDirectoryName(target));
                                var part = target + ".package-part"; entry.ExtractToFile(part, true);
                                if (!HashMatches(part, item.sha256)) { File.Delete(part); continue; }
                                if (File.Exists(target)) File.Delete(target);
                                File.Move(part, target);
                            }
                    }
                    catch (Exception) { }
                    finally { try { if (File.Exists(local)) File.Delete(local); } catch { } }
                    int done = System.Threading.Interlocked.Increment(ref completed);
                    // Package progress spans 35–75: with 4 chosen packages, the second done shows
                    // 35 + 2 × 40 / 4 = 55.
                    ShowDownloadBanter("Pacotes conferidos: " + done + "/" + chosen.Count, 35 + (int)(done * 40.0 / Math.Max(1, chosen.Count)));
                }
            });
            await Task.WhenAll(tasks);
            return true;
        }


        /// <summary>
        /// Runs on the thread pool. It filters out files already valid in staging, tries packages
        /// or the bulk zip, then starts up to 16 workers over the full changed list; each skips
        /// valid staged files and downloads the rest with up to three attempts. One file failing
        /// all attempts throws, and the whole update fails.
        /// </summary>
        async Task DownloadUpdatesAsync(UpdateManifest manifest, List<ManifestFile> changed)
        {
            await Task.Run(async () =>
            {
            string staging = Path.Combine(_root, ".quavolio-update", "staging");
            Directory.CreateDirectory(staging);
            try
            {
                ShowDownloadBanter("Baixando atualização...", 35);
                // SafeLocalPath runs first so an unsafe path throws before any staging path is
                // built from it.
                var pending = changed.Where(item =>
                {
                    SafeLocalPath(item.path);
                    string partial = Path.Combine(staging, item.path.Replace('/', Path.DirectorySeparatorChar));
                    return !File.Exists(partial) || new FileInfo(partial).Length != item.size || !HashMatches(partial, item.sha256);
                }).ToList();
                if (!await TryTransportPackagesAsync(manifest, pending, staging))
                    await TryBulkDownloadAsync(manifest, pending, staging);
                var remaining = changed.Where(item =>
                {
                    string partial = Path.Combine(staging, item.path.Replace('\\', Path.DirectorySeparatorChar));
                    return !File.Exists(partial) || new FileInfo(partial).Length != item.size || !HashMatches(partial, item.sha256);
                }).ToList();
                // The meter restarts with only the bytes still missing, so transfer progress
                // reflects what is left to download.
                if (remaining.Count > 0)
                {
                    long remainingBytes = remaining.Sum(item => item.size);
                    BeginTransfer(remainingBytes, "Recebendo arquivos");
                }
                else { _meter.End(); }
                // Raised to at least 16 to match the worker count; otherwise parallel requests to
                // one host would queue behind the default connection limit.
                ServicePointManager.DefaultConnectionLimit = Math.Max(ServicePointManager.DefaultConnectionLimit, 16);
                // At least 1 so the percentage division below is safe when every size is zero.
                long totalBytes = Math.Max(1L, changed.Sum(x => Math.Max(0L, x.size)));
                long completedBytes = 0; int completed = 0;
                ConcurrentQueue<ManifestFile> queue = new ConcurrentQueue<ManifestFile>(changed);
                Task[] workers = Enumerable.Range(0, Math.Min(16, changed.Count)).Select(async worker =>
                {
                    ManifestFile item;
                    while (queue.TryDequeue(out item))
                    {
                        SafeLocalPath(item.path);
                        string partial = Path.Combine(staging, item.path.Replace('/', Path.DirectorySeparatorChar));
                        Directory.CreateDirectory(Path.GetDirectoryName(partial));
                        bool ok = File.Exists(partial) && new FileInfo(partial).Length == item.size && HashMatches(partial, item.sha256);
                        string url = null;
                        if (!ok)
                        {
                            // Resolved relative to baseUrl, so baseUrl needs a trailing slash: one
                            // ending in /files/ yields /files/data/a%20b.dat, while one ending in
                            // /files drops the files segment.
                            url = new Uri(new Uri(manifest.baseUrl), EncodeRelativeUrl(item.path)).AbsoluteUri;
                            ValidateRemoteUrl(url);
                        }
                        Exception last = null;
                        // The loop body only runs while the file is not yet valid; an already
                        // valid staged file skips it with ok true.
                        for (int attempt = 1; !ok && attempt <= 3; attempt++)
                        {
                            try
                            {
                                // Cleared before each attempt so a failed partial download never
                                // survives into the next try.
                                if (File.Exists(partial)) File.Delete(partial);
                                using (var client = new WebClient())
                                {
                                    client.Headers[HttpRequestHeader.UserAgent] = "RaltaTia/" + LauncherVersion;
                                    WireDownload(client, item.path, item.size);
                                    await client.DownloadFileTaskAsync(new Uri(url), partial);
                                    _meter.Record(item.path, new FileInfo(partial).Length);
                                }
                                // A wrong size or hash counts as a failed attempt, is caught below
                                // and retried like a network error.
                                if (new FileInfo(partial).Length != item.size || !HashMatches(partial, item.sha256))
                                    throw new CryptographicException("SHA-256 inválido: " + item.path);
                                ok = true;
                            }
                            catch (Exception ex)
                            {
                                last = ex;
                                try { if (File.Exists(partial)) File.Delete(partial); } catch { }
                            }
                            if (!ok && attempt < 3)
                            {
                                // Tells the meter which attempt comes next, then waits 700 ms
                                // after the first failure and 1400 ms after the second.
                                _meter.Retry(attempt + 1);
                                await Task.Delay(700 * attempt);
                            }
                        }
                        if (!ok) throw new IOException("Falha: " + item.path, last);
                        // Workers finish concurrently, so both counters use Interlocked to avoid
                        // lost updates.
                        long doneBytes = System.Threading.Interlocked.Add(ref completedBytes, item.size);
                        int doneFiles = System.Threading.Interlocked.Increment(ref completed);
                        if (doneFiles % 12 == 0 || doneFiles == changed.Count)
                        {
                            // Maps bytes done into 35–83: with 100 MB total and 50 MB done, 35 +
                            // 50 × 48 / 100 = 59. Reported every 12 files and on the last one.
                            int percent = 35 + (int)Math.Min(48, doneBytes * 48 / totalBytes);
                            ShowDownloadBanter("Arquivos conferidos: " + doneFiles + " / " + changed.Count, percent);
                        }
                    }
                }).ToArray();
                await Task.WhenAll(workers);
            }
            finally { _meter.End(); StopDownloadBanter(); }
            });
        }

        /// <summary>
        /// Installs staged files. Each existing target is copied into backup-latest first, the
        /// staged file is copied over it, then files named in manifest.delete are backed up and
        /// removed. Any failure restores entries in reverse order and rethrows; staging is deleted
        /// either way.
        /// </summary>
        void ApplyUpdates(UpdateManifest manifest, List<ManifestFile> changed)
        {
            string updateDir = Path.Combine(_root, ".quavolio-update");
            string staging = Path.Combine(updateDir, "staging");
            string backup = Path.Combine(updateDir, "backup-latest");
            // Only the latest update's backup is kept; the previous one is removed here.
            if (Directory.Exists(backup)) Directory.Delete(backup, true);
            Directory.CreateDirectory(backup);

            // Each entry is (target path, backup path, whether the target existed before), read by
            // the rollback below.
            var applied = new List<Tuple<string,string,bool>>();
            try
            {
                // Install progress spans 84–97 over copies and deletions together.
                int total = Math.Max(1, changed.Count + (manifest.delete == null ? 0 : manifest.delete.Count));
                int done = 0;

                foreach (var item in changed)
                {
                    done++;
                    string target = SafeLocalPath(item.path);
                    string source = Path.Combine(staging, item.path.Replace('/', Path.DirectorySeparatorChar));
                    string backupPath = Path.Combine(backup, item.path.Replace('/', Path.DirectorySeparatorChar));
                    bool existed = File.Exists(target);

                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (existed)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(backupPath));
                        File.Copy(target, backupPath, true);
                    }

                    // Recorded before the copy, so a target that a failed copy left half-written
                    // is restored or removed on rollback.
                    applied.Add(Tuple.Create(target, backupPath, existed));
                    File.Copy(source, target, true);
                    int percent = 84 + (int)(done * 13.0 / total);
                    SetUi("Instalando atualização...", item.path, percent);
                }

                if (manifest.delete != null)
                {
                    foreach (var relative in manifest.delete)
                    {
                        done++;
                        // Checked explicitly for a clearer message; SafeLocalPath would also
                        // reject these paths.
                        if (IsProtectedRelativePath(relative)) throw new InvalidDataException("Manifesto tentou apagar arquivo protegido: " + relative);
                        string target = SafeLocalPath(relative);
                        // Deleting a file that is already absent is a no-op and is not recorded
                        // for rollback.
                        if (File.Exists(target))
                        {
                            string backupPath = Path.Combine(backup, relative.Replace('/', Path.DirectorySeparatorChar));
                            Directory.CreateDirectory(Path.GetDirectoryName(backupPath));
                            File.Copy(target, backupPath, true);
                            File.Delete(target);
                            applied.Add(Tuple.Create(target, backupPath, true));
                            int percent = 84 + (int)(done * 13.0 / total);
                            SetUi("Removendo arquivo antigo...", relative, percent);
                        }
                    }
                }

                // The version marker is written only after every copy and delete succeeded, so
                // FindChangedFiles' quick path trusts a completed install; the file is UTF-8
                // without a byte-order mark so the trimmed text compares cleanly.
                File.WriteAllText(Path.Combine(_root, ".quavolio-version"), manifest.releaseVersion ?? "", new UTF8Encoding(false));
            }
            catch
            {
                SetUi("Falha na atualização", "Restaurando arquivos anteriores...", 90);
                // Reverse order undoes later steps first. Targets that existed get their backup
                // copied back; new files are deleted. Each step swallows its own errors so the
                // rest still run.
                for (int i = applied.Count - 1; i >= 0; i--)
                {
                    var item = applied[i];
                    try
                    {
                        if (item.Item3 && File.Exists(item.Item2))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(item.Item1));
                            File.Copy(item.Item2, item.Item1, true);
                        }
                        else if (!item.Item3 && File.Exists(item.Item1))
                        {
                            File.Delete(item.Item1);
                        }
                    }
                    catch { }
                }
                // Rethrows the original exception so CheckAndUpdateAsync shows its message.
                throw;
            }
            finally
            {
                // Staging is removed even after a failed apply, so a later attempt downloads the
                // files again.
                try { if (Directory.Exists(staging)) Directory.Delete(staging, true); } catch { }
            }
        }

        /// <summary>
        /// Resolves the manifest's launchExe, or a default name when there is no manifest, through
        /// SafeLocalPath; if that throws, it falls back to the default name directly under _root.
        /// </summary>
        string GetLaunchPath() { try { return SafeLocalPath(_manifest != null && !String.IsNullOrWhiteSpace(_manifest.launchExe) ? _manifest.launchExe : "Quavolio Returns.exe"); } catch { return Path.Combine(_root, "Quavolio Returns.exe"); } }

        /// <summary>
        /// The full check: manifest, self-update, minimum version, then first install or diff,
        /// download and apply. Every error lands in one catch that marks the client unverified and
        /// disables Play. Its finally clears _busy and re-enables Play only when verified and the
        /// launch file exists.
        /// </summary>
        async Task CheckAndUpdateAsync(bool forceFull)
        {
            // Repair clicks during a running check return here without effect.
            if (_busy) return;
            StartBanterSession();
            SetBusy(true); _play.Enabled = false; SetVerificationState(false, false, false, false);
            try
            {
                _manifest = await FetchManifestAsync();
                // After a self-update the method returns while the window closes; the finally
                // block still runs.
                if (await TrySelfUpdateAsync(_manifest)) return;
                if (!MinimumLauncherSatisfied(_manifest))
                    throw new InvalidOperationException("Este launcher precisa ser atualizado para a versão " + _manifest.minLauncherVersion + " ou superior.");
                _serverBadge.Text = "●  ATUALIZADOR CONECTADO"; _serverBadge.ForeColor = Color.FromArgb(111,201,151);
                _version.Text = "Launcher " + LauncherVersion + "  •  Release " + (_manifest.releaseVersion ?? "?");
                // A first install is assumed when the launch executable named by the manifest is
                // absent.
                bool firstInstall = !File.Exists(Path.Combine(_root, _manifest.launchExe ?? "Quavolio Returns.exe"));
                if (firstInstall && _manifest.bootstrap != null)
                {
                    bool usedBootstrap = false, fallback = false;
                    // Any bootstrap failure switches to fetching every manifest file individually;
                    // files already valid in staging from a partial bootstrap are skipped there.
                    try { await Task.Run(() => DownloadBootstrapAsync(_manifest)); usedBootstrap = true; }
                    catch { fallback = true; }
                    if (fallback)
                    {
                        SetUi("Recuperação automática", "Pacote inicial indisponível. Baixando arquivos diretamente com validação SHA-256.", 20);
                        await DownloadUpdatesAsync(_manifest, _manifest.files);
                    }
                    // Both branches end in ApplyUpdates over every manifest file, copying the
                    // staged files into the installation.
                    await Task.Run(() => ApplyUpdates(_manifest, _manifest.files));
                    SetUi("Instalação concluída", _manifest.files.Count + (usedBootstrap ? " arquivos instalados pelo modo rápido com integridade validada." : " arquivos instalados pelo modo de recuperação com integridade validada."), 100);
                    SetVerificationState(true, (_manifest.clientVersion ?? "").StartsWith("15.30", StringComparison.OrdinalIgnoreCase), false, HasRollbackSnapshot());
                    _play.Enabled = File.Exists(GetLaunchPath());
                    return;
                }
                // Runs on the thread pool because hashing can be slow; its SetUi calls marshal
                // back on their own.
                var changed = await Task.Run(() => FindChangedFiles(_manifest, forceFull));
                if (changed.Count == 0)
                {
                    // Writing the marker when nothing changed lets the next launch use the quick
                    // size-only check.
                    File.WriteAllText(Path.Combine(_root, ".quavolio-version"), _manifest.releaseVersion ?? "", new UTF8Encoding(false));
                    SetUi("Client atualizado", "Todos os arquivos necessários estão íntegros. Você já pode jogar.", 100);
                    SetVerificationState(true, (_manifest.clientVersion ?? "").StartsWith("15.30", StringComparison.OrdinalIgnoreCase), false, HasRollbackSnapshot());
                    _play.Enabled = File.Exists(GetLaunchPath());
                    return;
                }
                // Only reached when files need replacing; a running game blocks the update but not
                // the up-to-date path above.
                if (GameIsRunning()) throw new InvalidOperationException("O Quavolio Returns está aberto. Feche o jogo para instalar " + changed.Count + " arquivo(s) pendente(s).");
                long bytes = changed.Sum(x => Math.Max(0L, x.size));
                SetUi("Atualização encontrada", changed.Count + " arquivo(s) • " + FormatBytes(bytes) + " para baixar.", 35);
                // Always true on this path; passed through to SetVerificationState.
                bool patchUsed = true;
                await DownloadUpdatesAsync(_manifest, changed);
                await Task.Run(() => ApplyUpdates(_manifest, changed));
                SetUi("Atualização concluída", changed.Count + " arquivo(s) atualizado(s) com integridade verificada.", 100);
                SetVerificationState(true, (_manifest.clientVersion ?? "").StartsWith("15.30", StringComparison.OrdinalIgnoreCase), patchUsed, HasRollbackSnapshot());
                _play.Enabled = File.Exists(GetLaunchPath());
            }
            catch (Exception ex)
            {
                // Any failure leaves Play disabled and shows the message with a retry hint; a
                // message box appears only for a manual repair (forceFull).
                _serverBadge.Text = "●  ATUALIZAÇÃO NÃO VALIDADA"; _serverBadge.ForeColor = Color.FromArgb(224,157,101);
                SetVerificationState(false, false, false, false);
                bool hasLocalLaunch = File.Exists(Path.Combine(_root, "Quavolio Returns.exe")); _play.Enabled = false;
                SetUi(hasLocalLaunch ? "Não foi possível verificar updates" : "Launcher bloqueado", ex.Message + " Use VERIFICAR / REPARAR para tentar novamente.", 0);
                if (forceFull) MessageBox.Show(this, ex.Message, "RaltaTia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally { _meter.End(); FinishBanterSession(); _busy = false; _repair.Enabled = true; _website.Enabled = true; _folder.Enabled = true; _play.Enabled = _clientVerified && File.Exists(GetLaunchPath()); }
        }

        /// <summary>
        /// Divides by 1024 until below 1024 or GB is reached: 1536 gives "1.5 KB", 157286400 gives
        /// "150 MB" (no decimal from 100 up).
        /// </summary>
        string FormatBytes(long bytes)
        {
            double val = bytes; string[] units = { "B", "KB", "MB", "GB" }; int i = 0;
            while (val >= 1024 && i < units.Length - 1) { val /= 1024; i++; }
            return val.ToString(val >= 100 ? "0" : "0.0") + " " + units[i];
        }

        /// <summary>
        /// Refuses while busy or unverified, checks that the executable exists, starts it with
        /// _root as working directory, then minimizes the launcher.
        /// </summary>
        void LaunchGame()
        {
            if (_busy || !_clientVerified) return;
            string exe = GetLaunchPath();
            if (!File.Exists(exe)) { MessageBox.Show(this, "Quavolio Returns.exe não foi encontrado.", "RaltaTia", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
            try { Process.Start(new ProcessStartInfo { FileName = exe, WorkingDirectory = _root, UseShellExecute = true }); WindowState = FormWindowState.Minimized; }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, "Não foi possível iniciar o Quavolio", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Only absolute http and https URLs are opened; anything else is ignored.
        /// </summary>
        void OpenExternal(string url)
        {
            if (String.IsNullOrWhiteSpace(url)) return; Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u) || (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps)) return;
            // Where the runtime cannot shell-execute a URL (Mono never reaches xdg-open), explorer.exe
            // is handed the link, as Windows' own explorer.exe opens it in the default browser.
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); } catch { try { Process.Start("explorer.exe", "\"" + url + "\""); } catch { } }
        }

        /// <summary>
        /// Reads an embedded resource named by a fixed prefix plus the file name and returns an
        /// independent Bitmap, so the stream can be disposed; returns null when the resource is
        /// missing.
        /// </summary>
        Image BundledImage(string name)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Quavolio.Art." + name))
            {
                if (stream == null) return null;
                using (var img = Image.FromStream(stream)) return new Bitmap(img);
            }
        }

        /// <summary>
        /// Stops and disposes the timers so no tick fires into disposed controls; _banterTimer is
        /// readonly, so it is disposed but not set to null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_bannerTimer != null) { _bannerTimer.Stop(); _bannerTimer.Dispose(); _bannerTimer = null; }
                if (_presentationTimer != null) { _presentationTimer.Stop(); _presentationTimer.Dispose(); _presentationTimer = null; }
                if (_banterTimer != null) { _banterTimer.Stop(); _banterTimer.Dispose(); }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wraps the three slides: adding 3 keeps the sum non-negative, so from slide 0 with
        /// direction -1, (0 - 1 + 3) % 3 = 2.
        /// </summary>
        void ChangeBanner(int direction) { _hero.Slide = (_hero.Slide + direction + 3) % 3; _hero.Invalidate(); }
        void BeginTransfer(long bytes, string phase) { _meter.Begin(bytes, phase); }
        /// <summary>
        /// Resets the item's byte count, then reports the cumulative BytesReceived under the same
        /// key on each progress event, so retries start from zero for that file.
        /// </summary>
        void WireDownload(WebClient client, string key, long expected)
        {
            _meter.ResetItem(key);
            client.DownloadProgressChanged += (sender, args) => _meter.Record(key, args.BytesReceived);
        }

        /// <summary>
        /// Called every 250 ms. It does nothing while no transfer is active; otherwise it maps the
        /// meter's fraction, capped at 1, into 35–83, so 0.5 shows 59%.
        /// </summary>
        void RenderTransfer()
        {
            TransferSnapshot s = _meter.Snapshot(); if (!s.Active) return;
            _transferLabel.Text = s.Text;
            int percent = 35 + (int)(Math.Min(1, s.Fraction) * 48.0);
            _progress.Value = percent; _percentage.Text = percent + "%";
        }

        /// <summary>
        /// Every navigation, banner and action button shares one dark style; the action runs on
        /// each click.
        /// </summary>
        Button Nav(string text, Action action)
        {
            var b = MakeButton(text, Color.FromArgb(16,34,39), Color.FromArgb(206,220,214));
            b.TabStop = true;
            b.Click += delegate { action(); };
            return b;
        }

        /// <summary>
        /// Fixed-size label that shows an ellipsis instead of growing, used for text that changes
        /// at run time.
        /// </summary>
        Label FixedLabel(string text, float size, Color color, FontStyle style)
        {
            var l = MakeLabel(text,size,color,style); l.AutoSize=false; l.AutoEllipsis=true; return l;
        }

        /// <summary>
        /// Builds the layout: a 66 px title bar, then a content table with the hero filling the
        /// rest, a 112 px feature row, a 178 px progress panel and a 23 px footer. It assigns every
        /// label and button the other methods use, so it must finish before SetUi or SetBusy can
        /// run.
        /// </summary>
        void BuildUi()
        {
            SuspendLayout(); BackColor=Color.FromArgb(6,17,22);
            var root=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=1,RowCount=2,Margin=Padding.Empty,Padding=Padding.Empty,BackColor=BackColor};
            root.RowStyles.Add(new RowStyle(SizeType.Absolute,66)); root.RowStyles.Add(new RowStyle(SizeType.Percent,100f)); Controls.Add(root);
            var titlebar=new Panel{Dock=DockStyle.Fill,Margin=Padding.Empty,BackColor=Color.FromArgb(8,23,28)}; root.Controls.Add(titlebar,0,0);
            // Dragging is wired on the title bar only, because the window has no border.
            titlebar.MouseDown+=BeginDrag; titlebar.MouseMove+=DragWindow;
            var brand=new PictureBox{Image=BundledImage("logo-square.png"),SizeMode=PictureBoxSizeMode.Zoom,Bounds=new Rectangle(21,12,42,42)}; titlebar.Controls.Add(brand);
            var wordmark=MakeLabel("QUAVOLIO",18,Color.FromArgb(244,234,202),FontStyle.Bold);wordmark.Location=new Point(73,8);titlebar.Controls.Add(wordmark);
            var tagline=MakeLabel("R E T U R N S   /   LAUNCHER",7.5f,Color.FromArgb(172,151,106),FontStyle.Bold);tagline.Location=new Point(75,39);titlebar.Controls.Add(tagline);
            var nav=new FlowLayoutPanel{Dock=DockStyle.Right,Width=434,Padding=new Padding(0,16,12,0),WrapContents=false,FlowDirection=FlowDirection.LeftToRight};titlebar.Controls.Add(nav);
            // Click handlers read _config when clicked, not when built. Single-character buttons
            // (minimize, close) are 35 px wide, the rest 106 px.
            foreach(var b in new[]{Nav("NOVIDADES",delegate{OpenExternal(_config.websiteUrl.TrimEnd('/')+"/"+_bannerLinks[0]);}),Nav("WIKI",delegate{OpenExternal(_config.websiteUrl.TrimEnd('/')+"/"+_bannerLinks[2]);}),Nav("SUPORTE",delegate{OpenExternal(_config.supportUrl);}),Nav("—",delegate{WindowState=FormWindowState.Minimized;}),Nav("×",delegate{Close();})})
            { b.Size=new Size(b.Text.Length<2?35:106,34); b.Margin=new Padding(0,0,6,0); nav.Controls.Add(b); }
            var content=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=1,RowCount=4,Padding=new Padding(24,17,24,12),Margin=Padding.Empty,BackColor=BackColor};root.Controls.Add(content,0,1);content.RowStyles.Add(new RowStyle(SizeType.Percent,100f));content.RowStyles.Add(new RowStyle(SizeType.Absolute,112));content.RowStyles.Add(new RowStyle(SizeType.Absolute,178));content.RowStyles.Add(new RowStyle(SizeType.Absolute,23));
            _hero=new QuavolioHero{Dock=DockStyle.Fill,Margin=new Padding(0,0,0,16),Art=new[]{BundledImage("hero.jpg"),BundledImage("guild.jpg"),BundledImage("spells.jpg")}};
            content.Controls.Add(_hero,0,0);
            // The link is chosen at click time from the slide then showing.
            var explore=Nav("EXPLORAR O REINO  ↗",delegate{OpenExternal(_config.websiteUrl.TrimEnd('/')+"/"+_bannerLinks[_hero.Slide]);}); explore.Size=new Size(190,32); explore.Location=new Point(32,_hero.Height-46); explore.Anchor=AnchorStyles.Bottom|AnchorStyles.Left; _hero.Controls.Add(explore);
            // Positioned from the hero's size at creation and anchored bottom-right so they follow
            // later resizes.
            var controls=new FlowLayoutPanel{Size=new Size(154,32),Location=new Point(_hero.Width-174,_hero.Height-46),Anchor=AnchorStyles.Bottom|AnchorStyles.Right,BackColor=Color.Transparent,WrapContents=false};
            var prev=Nav("‹",delegate{ChangeBanner(-1);}); prev.Size=new Size(38,30);
            _bannerPause=Nav("Ⅱ",delegate{_bannerPaused=!_bannerPaused;_bannerPause.Text=_bannerPaused?"▶":"Ⅱ";_bannerPause.AccessibleName=_bannerPaused?"Reproduzir banners":"Pausar banners";}); _bannerPause.Size=new Size(38,30);
            _bannerPause.AccessibleName="Pausar banners";
            var next=Nav("›",delegate{ChangeBanner(1);}); next.Size=new Size(38,30);
            prev.AccessibleName="Banner anterior"; next.AccessibleName="Próximo banner";
            controls.Controls.Add(prev);controls.Controls.Add(_bannerPause);controls.Controls.Add(next); _hero.Controls.Add(controls);
            var features=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=3,RowCount=1,Margin=new Padding(0,0,0,16),Padding=Padding.Empty}; for(int c=0;c<3;c++)features.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,33.333f)); content.Controls.Add(features,0,1);
            var featureTitles=new[]{"Guias para sua jornada","Encontre sua guild","O Quavolio está evoluindo"};
            var eyebrows=new[]{"WIKI DO QUAVOLIO","JOGUE EM COMUNIDADE","NOVIDADES DO REINO"};
            var descriptions=new[]{"Vocações, quests e sistemas do jogo.","Aliados para a sua próxima aventura.","Acompanhe as melhorias publicadas."};
            var links=new[]{_bannerLinks[2],_bannerLinks[1],_bannerLinks[0]};var arts=new[]{"spells.jpg","guild.jpg","hero.jpg"};
            // index is copied per iteration so each card's closure opens its own link rather than
            // the loop's final value.
            for(int i=0;i<3;i++){int index=i;var f=new QuavolioFeature{Dock=DockStyle.Fill,Text=featureTitles[i],Eyebrow=eyebrows[i],Description=descriptions[i],Art=BundledImage(arts[i]),Margin=new Padding(i==0?0:5,0,i==2?0:5,0),AccessibleName=featureTitles[i]};f.Click+=delegate{OpenExternal(_config.websiteUrl.TrimEnd('/')+"/"+links[index]);};features.Controls.Add(f,i,0);}
            var progressPanel=new PremiumPanel{Dock=DockStyle.Fill,Margin=Padding.Empty,TopColor=Color.FromArgb(13,31,37),BottomColor=Color.FromArgb(9,25,31),BorderColor=Color.FromArgb(51,75,72),CornerRadius=10}; content.Controls.Add(progressPanel,0,2);
            var stateRow=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=2,RowCount=1,Padding=new Padding(22,16,22,16),BackColor=Color.Transparent,Margin=Padding.Empty}; stateRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,70)); stateRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,30)); progressPanel.Controls.Add(stateRow);
            var state=new TableLayoutPanel{Dock=DockStyle.Fill,RowCount=5,ColumnCount=2,Margin=new Padding(0,0,24,0),BackColor=Color.Transparent}; state.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100)); state.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,86));
            int[] heights={29,34,12,27,27}; foreach(int h in heights)state.RowStyles.Add(new RowStyle(SizeType.Absolute,h)); stateRow.Controls.Add(state,0,0);
            _status=FixedLabel("Preparando sua aventura…",14,Color.FromArgb(243,239,218),FontStyle.Bold);_status.Dock=DockStyle.Fill;state.Controls.Add(_status,0,0);
            _percentage=FixedLabel("0%",13,Color.FromArgb(230,194,112),FontStyle.Bold);_percentage.Dock=DockStyle.Fill;_percentage.TextAlign=ContentAlignment.MiddleRight;state.Controls.Add(_percentage,1,0);
            _detail=FixedLabel("Conectando ao atualizador oficial.",9,Color.FromArgb(169,194,190),FontStyle.Regular);_detail.Dock=DockStyle.Fill;state.Controls.Add(_detail,0,1); state.SetColumnSpan(_detail,2);
            _progress=new GoldProgressBar{Dock=DockStyle.Fill,Margin=new Padding(0,1,0,3)}; state.Controls.Add(_progress,0,2); state.SetColumnSpan(_progress,2);
            _transferLabel=FixedLabel("Somente os arquivos necessários serão atualizados.",8.5f,Color.FromArgb(142,173,171),FontStyle.Regular);_transferLabel.Dock=DockStyle.Fill;_transferLabel.Padding=new Padding(0,4,0,0);state.Controls.Add(_transferLabel,0,3);state.SetColumnSpan(_transferLabel,2);
            var actions=new FlowLayoutPanel{Dock=DockStyle.Fill,Margin=Padding.Empty,WrapContents=false};state.Controls.Add(actions,0,4);state.SetColumnSpan(actions,2);
            // Repair runs the same check with forceFull, which hashes every file whose size
            // matches.
            _repair=Nav("VERIFICAR / REPARAR",async delegate{await CheckAndUpdateAsync(true);});_repair.Size=new Size(168,25);actions.Controls.Add(_repair);
            _website=Nav("SITE OFICIAL",delegate{OpenExternal(_config.websiteUrl);});_website.Size=new Size(112,25);actions.Controls.Add(_website);
            // Opens the installation folder in Explorer; the path is quoted for spaces.
            _folder=Nav("ABRIR PASTA",delegate{Process.Start("explorer.exe","\""+_root+"\"");});_folder.Size=new Size(112,25);actions.Controls.Add(_folder);
            var client=new TableLayoutPanel{Dock=DockStyle.Fill,RowCount=3,ColumnCount=1,Margin=new Padding(0),BackColor=Color.Transparent};client.RowStyles.Add(new RowStyle(SizeType.Absolute,29));client.RowStyles.Add(new RowStyle(SizeType.Percent,100));client.RowStyles.Add(new RowStyle(SizeType.Absolute,30));stateRow.Controls.Add(client,1,0);
            _serverBadge=FixedLabel("●  CONECTANDO AO ATUALIZADOR",7.5f,Color.FromArgb(144,175,169),FontStyle.Bold);_serverBadge.TextAlign=ContentAlignment.MiddleCenter;_serverBadge.Dock=DockStyle.Fill;client.Controls.Add(_serverBadge,0,0);
            _play=MakeButton("JOGAR AGORA",Color.FromArgb(192,139,43),Color.FromArgb(255,247,220));_play.Font=new Font("Segoe UI",14,FontStyle.Bold);_play.Dock=DockStyle.Fill;_play.TabStop=true;_play.Enabled=false;_play.Margin=new Padding(0,5,0,5);_play.Click+=delegate{LaunchGame();};client.Controls.Add(_play,0,1);
            _readyText=FixedLabel("VERIFICAÇÃO PENDENTE",8,Color.FromArgb(139,166,163),FontStyle.Bold);_readyText.TextAlign=ContentAlignment.MiddleCenter;_readyText.Dock=DockStyle.Fill;client.Controls.Add(_readyText,0,2);
            var bottom=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=2,Margin=Padding.Empty};bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,58));bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,42));content.Controls.Add(bottom,0,3);_tip=FixedLabel("Seu próximo capítulo espera por você.",8,Color.FromArgb(111,143,143),FontStyle.Regular); _tip.Dock=DockStyle.Fill;_tip.Padding=new Padding(0,4,0,0); bottom.Controls.Add(_tip,0,0);_version=FixedLabel("Launcher "+LauncherVersion,8,Color.FromArgb(150,147,119),FontStyle.Regular); _version.Dock=DockStyle.Fill; _version.TextAlign=ContentAlignment.MiddleRight; bottom.Controls.Add(_version,1,0);
            _bannerTimer=new Timer { Interval=9000 };
            // Advances the banner every 9 seconds unless paused, minimized or the pointer is over
            // the hero.
            _bannerTimer.Tick+=delegate { if (!_bannerPaused && WindowState != FormWindowState.Minimized && !_hero.ClientRectangle.Contains(_hero.PointToClient(Cursor.Position))) ChangeBanner(1); };
            // The 250 ms timer drives RenderTransfer, so transfer text and progress come from the
            // meter rather than from each download callback.
            _bannerTimer.Start(); _presentationTimer=new Timer { Interval=250 }; _presentationTimer.Tick+=delegate { RenderTransfer(); }; _presentationTimer.Start();
            // Starts unverified, so Play stays disabled until a check succeeds.
            SetVerificationState(false,false,false,false);
            ResumeLayout(true);
        }
    }
}
