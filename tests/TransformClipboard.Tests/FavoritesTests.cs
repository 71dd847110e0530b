/*
 * Checks that Favorites counts uses per key, saves them to a JSON file and reads them back ordered
 * by count. It works in a fresh temporary directory that is removed afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace TransformClipboard.Tests
{
    public class FavoritesTests
    {
        [Fact]
        public void CountsAreSavedOrderedAndReset()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            try
            {
                var file = Path.Combine(dir.FullName, "Favorites.json");
                var fav = new Favorites(file);
                fav.Increment("LISTS_REVERSE_LIST");
                fav.Increment("WEB_URL_ENCODE");
                fav.Increment("WEB_URL_ENCODE");
                fav.Increment("WEB_URL_ENCODE");
                fav.Increment("STRINGS_REVERSE_STRING");
                fav.Increment("STRINGS_REVERSE_STRING");
                fav.Save();

                var reloaded = new Favorites(file);
                Assert.Equal(3, reloaded.Count);
                // The counts are 3, 2 and 1, so keys come back highest first. A limit of 5 returns
                // all three, 2 keeps the top two, and 0 returns none.
                Assert.Equal(new[] { "WEB_URL_ENCODE", "STRINGS_REVERSE_STRING", "LISTS_REVERSE_LIST" }, reloaded.GetOrderedKeys(5));
                Assert.Equal(new[] { "WEB_URL_ENCODE", "STRINGS_REVERSE_STRING" }, reloaded.GetOrderedKeys(2));
                Assert.Empty(reloaded.GetOrderedKeys(0));

                reloaded.Reset();
                // A new instance reads zero entries, so Reset also clears the saved file.
                Assert.Equal(0, new Favorites(file).Count);
            }
            finally
            {
                dir.Delete(true);
            }
        }
    }
}
