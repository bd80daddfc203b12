using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelbeMex;
using Xunit;

namespace ObdeVo.Tests
{
    public class FileLoggerTests
    {
        [Fact]
        public void LinesWrittenFromSeveralThreadsAreAllKept()
        {
            string marker = Guid.NewGuid().ToString();

            Parallel.For(0, 50, i => FileLogger.WriteTraceInfo(4, marker + " " + i, "LinesWrittenFromSeveralThreadsAreAllKept"));

            string[] lines = File.ReadAllLines(Path.Combine(Path.GetTempPath(), "ObdeVo.log")).Where(l => l.Contains(marker)).ToArray();
            Assert.Equal(50, lines.Length);
            Assert.All(Enumerable.Range(0, 50), i => Assert.Contains(lines, l => l.EndsWith(marker + " " + i)));
        }
    }
}
