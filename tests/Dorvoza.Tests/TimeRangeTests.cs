/*
 * Asserts that a TimeRange given start and end hours and minutes contains its start but not its
 * end.
 */
using System;
using System.IO;
using Xunit;

namespace Dorvoza.Tests
{
    public class TimeRangeTests
    {
        [Fact]
        public void TimeRangeIsInAtItsEdges()
        {
            var range = new TimeRange(9, 0, 17, 30);
            Assert.True(range.IsIn(new TimeSpan(9, 0, 0)));
            Assert.True(range.IsIn(new TimeSpan(17, 29, 59)));
            // The end time itself is outside the range.
            Assert.False(range.IsIn(new TimeSpan(17, 30, 0)));
            Assert.False(range.IsIn(new TimeSpan(8, 59, 59)));
            // An end of 24:00 still takes in the day's last second.
            Assert.True(new TimeRange(0, 0, 24, 0).IsIn(new TimeSpan(23, 59, 59)));
        }
    }
}
