/*
 * Checks the Tools extension helpers: Let returns its block's result or just runs it, Apply runs
 * its block and hands back the receiver, and LetIfNotNull skips its block on a null receiver.
 */
using System.Collections.Generic;
using Tools;
using Xunit;

namespace Tests
{
    public class ToolsTests
    {
        [Fact]
        public void LetApplyAndLetIfNotNullRunTheirBlocks()
        {
            Assert.Equal(3, "abc".Let(s => s.Length));

            var seen = new List<string>();
            "x".Let(s => seen.Add(s));
            var list = new List<int>().Apply(l => l.Add(1));
            ((string)null).LetIfNotNull(s => seen.Add("null"));
            "y".LetIfNotNull(s => seen.Add(s));

            Assert.Equal(new[] { 1 }, list);
            Assert.Equal(new[] { "x", "y" }, seen);
        }
    }
}
