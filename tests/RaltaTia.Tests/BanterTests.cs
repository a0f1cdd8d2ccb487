using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RaltaTia.Tests
{
    public class BanterTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "banter-" + Guid.NewGuid().ToString("N"));
        string StateFile { get { return Path.Combine(_dir, ".quavolio-update", "tibia-banter-state.txt"); } }

        public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

        static string[] Take(TibiaBanter banter, int count) { return Enumerable.Range(0, count).Select(i => banter.Next()).ToArray(); }

        void WriteState(int cursor, int previous)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllLines(StateFile, new[] { "QuavolioBanterV1", cursor.ToString(), previous.ToString(), string.Join(",", Enumerable.Range(0, TibiaBanter.Count)) });
        }

        [Fact]
        public void EveryTipIsShownOncePerCycleAndARestartResumesTheCycle()
        {
            var first = Take(new TibiaBanter(_dir), 10);
            var rest = Take(new TibiaBanter(_dir), TibiaBanter.Count - 10);
            Assert.Equal(TibiaBanter.Count, first.Concat(rest).Distinct().Count());
        }

        [Fact]
        public void ACorruptOrInconsistentStateStartsAFreshCycle()
        {
            foreach (var state in new[] { "garbage", "QuavolioBanterV1\n5\n0\n" + string.Join(",", Enumerable.Range(0, TibiaBanter.Count)) })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                File.WriteAllText(StateFile, state);
                Assert.Equal(TibiaBanter.Count, Take(new TibiaBanter(_dir), TibiaBanter.Count).Distinct().Count());
            }
        }

        [Fact]
        public void ANewCycleNeverOpensWithTheTipThatClosedTheLastOne()
        {
            WriteState(TibiaBanter.Count - 1, TibiaBanter.Count - 2);
            string last = new TibiaBanter(_dir).Next();
            for (int i = 0; i < 2000; i++)
            {
                WriteState(TibiaBanter.Count, TibiaBanter.Count - 1);
                Assert.NotEqual(last, new TibiaBanter(_dir).Next());
            }
        }
    }
}
