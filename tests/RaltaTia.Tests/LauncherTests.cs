using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace RaltaTia.Tests
{
    public class LauncherTests : InstallTest
    {
        static readonly string Explorer = Path.Combine(Bin, "explorer.exe.log");

        [Fact]
        public void StartBuildsTheBorderlessWindowWithEveryControlAndPlayDisabled()
        {
            using (var form = NewForm())
            {
                foreach (var text in new[] { "QUAVOLIO", "NOVIDADES", "WIKI", "SUPORTE", "—", "×", "EXPLORAR O REINO  ↗", "‹", "Ⅱ", "›",
                    "Guias para sua jornada", "Encontre sua guild", "O Quavolio está evoluindo", "VERIFICAR / REPARAR", "SITE OFICIAL", "ABRIR PASTA", "Launcher 1.0.22" })
                    Assert.NotNull(Find(form, text));
                Assert.False(Find(form, "JOGAR AGORA").Enabled);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.All(Field<QuavolioHero>(form, "_hero").Art, Assert.NotNull);
            }
        }

        [Fact]
        public void ASecondCopyOnlySaysThatTheLauncherIsOpen()
        {
            var main = new Thread(() => typeof(QuavolioForm).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true };
            using (new Mutex(true, @"Local\QuavolioReturnsLauncher"))
            {
                main.Start();
                Assert.Equal("RaltaTia", CloseMessageBox());
                Assert.True(main.Join(5000));
            }
        }

        [Fact]
        public void AnErrorFromTheWindowIsShownAsFatal()
        {
            WriteConfig(new { manifestUrl = "" });
            var main = new Thread(() => typeof(QuavolioForm).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true };
            main.Start();
            Assert.Equal("RaltaTia - erro fatal", CloseMessageBox());
            Assert.True(main.Join(5000));
        }

        [Fact]
        public void ConfigurationComesFromTheFileOrTheDefaults()
        {
            using (var form = new QuavolioForm(false))
                Assert.Equal("https://game-portal.example/launcher/manifest.json", Field<LauncherConfig>(form, "_config").manifestUrl);
            WriteConfig(new { manifestUrl = "https://a.example/m.json", signatureUrl = "https://a.example/m.sig", supportUrl = "https://game-portal.example/?subtopic=support" });
            using (var form = new QuavolioForm(false))
            {
                var config = Field<LauncherConfig>(form, "_config");
                Assert.Equal("https://a.example/m.json", config.manifestUrl);
                Assert.Equal("https://game-portal.example/?subtopic=faq", config.supportUrl);
            }
        }

        [Theory]
        [InlineData("", "https://a.example/m.sig", true)]
        [InlineData("not a url", "https://a.example/m.sig", true)]
        [InlineData("http://a.example/m.json", "https://a.example/m.sig", true)]
        [InlineData("http://127.0.0.1/m.json", "http://localhost/m.sig", false)]
        public void AnInvalidConfigurationStopsTheStart(string manifestUrl, string signatureUrl, bool allowHttpLocalhost)
        {
            WriteConfig(new { manifestUrl, signatureUrl, allowHttpLocalhost });
            Assert.Throws<InvalidDataException>(() => new QuavolioForm(false));
        }

        [Fact]
        public void PlainHttpIsAllowedOnEveryLoopbackNameWithTheFlag()
        {
            WriteConfig(new { manifestUrl = "http://[::1]:1/m.json", signatureUrl = "http://localhost:1/m.sig", allowHttpLocalhost = true });
            using (var form = new QuavolioForm(false)) Call(form, "ValidateRemoteUrl", "http://127.0.0.1:1/x");
        }

        [Fact]
        public void PlayStartsTheVerifiedGameInTheInstallFolderAndMinimizes()
        {
            StandIn(Local(GameExe), Local("game.log"));
            using (var form = NewForm())
            {
                var play = Find(form, "JOGAR AGORA");
                Call(form, "SetBusy", false);
                Assert.False(play.Enabled);
                Call(form, "LaunchGame");
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                Call(form, "SetVerificationState", true, true, false, false);
                Call(form, "SetBusy", false);
                Assert.True(play.Enabled);
                Click(play);
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
                Runs(Local("game.log"));
                Assert.Equal(Root + "|", File.ReadAllText(Local("game.log")).Trim());
            }
        }

        [Fact]
        public void LinksOpenOnlyAbsoluteWebPagesAndExploreFollowsTheSlide()
        {
            using (var server = new FileServer())
            using (var form = NewForm(server))
            {
                foreach (var text in new[] { "NOVIDADES", "WIKI", "SUPORTE", "SITE OFICIAL", "Encontre sua guild" }) Click(Find(form, text));
                foreach (var url in new[] { "ftp://127.0.0.1/x", "relative/page", "" }) Call(form, "OpenExternal", url);
                Click(Find(form, "›"));
                Click(Find(form, "EXPLORAR O REINO  ↗"));
                var expected = new[] { "?subtopic=quavolio&action=wiki_novidades", "?subtopic=quavolio&action=wiki", "?subtopic=faq", "", "?subtopic=guilds", "?subtopic=guilds" };
                Assert.Equal(expected.Select(server.Url).OrderBy(x => x), Runs(Explorer, 6).OrderBy(x => x));
            }
        }

        [Fact]
        public void OpenFolderHandsTheInstallFolderToExplorer()
        {
            using (var form = NewForm())
            {
                Click(Find(form, "ABRIR PASTA"));
                Assert.Equal(new[] { Root }, Runs(Explorer));
            }
        }

        [Fact]
        public void TheTitleBarMovesTheWindowAndItsButtonsMinimizeAndClose()
        {
            using (var form = NewForm())
            {
                var start = form.Location;
                Call(form, "BeginDrag", form, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Call(form, "DragWindow", form, new MouseEventArgs(MouseButtons.Left, 0, 25, 40, 0));
                Assert.Equal(new Point(start.X + 15, start.Y + 30), form.Location);
                Click(Find(form, "—"));
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
                form.Show();
                Click(Find(form, "×"));
                Application.DoEvents();
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void TheBannerWrapsBothWaysAndAdvancesOnlyWhenNotPaused()
        {
            using (var form = NewForm())
            {
                var hero = Field<QuavolioHero>(form, "_hero");
                var timer = Field<System.Windows.Forms.Timer>(form, "_bannerTimer");
                Cursor.Position = Point.Empty;
                Click(Find(form, "‹"));
                Assert.Equal(2, hero.Slide);
                Click(Find(form, "›"));
                Assert.Equal(0, hero.Slide);
                Click(Find(form, "Ⅱ"));
                Tick(timer);
                Assert.Equal(0, hero.Slide);
                Click(Find(form, "▶"));
                Tick(timer);
                Assert.Equal(1, hero.Slide);
                form.WindowState = FormWindowState.Minimized;
                Tick(timer);
                Assert.Equal(1, hero.Slide);
            }
        }

        [Fact]
        public void TipsChangeWhileACheckRunsButNotOverAnError()
        {
            using (var form = NewForm())
            {
                var tip = Field<Label>(form, "_tip");
                var timer = Field<System.Windows.Forms.Timer>(form, "_banterTimer");
                string first = tip.Text;
                Call(form, "StartBanterSession");
                Assert.NotEqual(first, tip.Text);
                string shown = tip.Text;
                Tick(timer);
                Assert.NotEqual(shown, tip.Text);
                shown = tip.Text;
                Call(form, "SetUi", "Falha na atualização", "", 0);
                Tick(timer);
                Assert.Equal(shown, tip.Text);
            }
        }

        [Theory]
        [InlineData("Falha na atualização", true)]
        [InlineData("Não foi possível verificar updates", true)]
        [InlineData("Launcher bloqueado", true)]
        [InlineData("Erro", true)]
        [InlineData("Falha na atualização: restaurando arquivos", true)]
        [InlineData("Atualização concluída", false)]
        [InlineData(null, false)]
        public void TipsPauseOnlyWhileTheStatusReadsAsAnError(string status, bool blocking)
        {
            Assert.Equal(blocking, (bool)Call(typeof(QuavolioForm), "IsBanterBlockingStatus", status));
        }

        [Fact]
        public void TransferProgressAddsUpParallelItemsAndDropsAFailedAttempt()
        {
            using (var form = NewForm())
            {
                Call(form, "BeginTransfer", 1000L, "Recebendo arquivos");
                var meter = Field<TransferMeter>(form, "_meter");
                Parallel.For(0, 4, i => { for (int bytes = 10; bytes <= 100; bytes += 10) meter.Record("item" + i, bytes); });
                Call(form, "RenderTransfer");
                Assert.Equal(35 + 19, Field<GoldProgressBar>(form, "_progress").Value);
                meter.ResetItem("item0");
                meter.Retry(2);
                Call(form, "RenderTransfer");
                Assert.Equal("49%", Field<Label>(form, "_percentage").Text);
                Assert.Contains("Recebendo arquivos", Field<Label>(form, "_transferLabel").Text);
                Assert.Contains("tentativa 2", Field<Label>(form, "_transferLabel").Text);
            }
        }
    }
}
