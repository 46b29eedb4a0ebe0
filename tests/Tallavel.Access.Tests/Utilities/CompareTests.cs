/*
 * Checks the Compare extension on string arrays: a left item listed twice shows up once among the
 * Equal keys, left-only items land in Removed, and right-only items land in Added.
 */
namespace Tallavel.Access.Tests.Utilities
{
    using Tallavel.Access.Utilities;

    using Xunit;

    public class CompareTests
    {
        [Fact]
        public void A_left_item_listed_twice_is_compared_once()
        {
            var result = new[] { "door", "door", "lift" }.Compare(new[] { "door", "gate" });

            Assert.Equal(new[] { "door" }, result.Equal.Keys);
            Assert.Equal(new[] { "lift" }, result.Removed);
            Assert.Equal(new[] { "gate" }, result.Added);
        }
    }
}
