using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace ObdeVo.Tests
{
    public class ResourcesTests
    {
        /// <summary>
        /// A missing string reads as null, which String.Format and ShowBalloonTip throw on.
        /// </summary>
        [Fact]
        public void EveryStringTheCodeReadsIsInTheResources()
        {
            string src = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src"));
            ResourceManager rm = new ResourceManager("VelbeMex.Properties.Resources", typeof(VelbeMex.ValroBexUtils).Assembly);

            string[] names = Directory.GetFiles(src, "*.cs")
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(IDS_[A-Z0-9_]+)\"").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToArray();

            Assert.NotEmpty(names);
            Assert.All(names, name => Assert.False(string.IsNullOrEmpty(rm.GetString(name)), name));
        }
    }
}
