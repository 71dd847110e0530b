/*
 * Checks when PowerCopyShellMenu offers its menu, through a subclass that sets the selection and
 * calls the protected CanShowMenu.
 */
using Xunit;

namespace TransformClipboard.Tests
{
    public class PowerCopyShellMenuTests
    {
        private class Menu : PowerCopyShellMenu
        {
            public bool ShowsFor(params string[] paths)
            {
                SelectedItemPaths = paths;
                return CanShowMenu();
            }
        }

        [Fact]
        public void MenuShowsForTheAppAndItsShortcuts()
        {
            var menu = new Menu();
            // The menu shows for an empty selection, for TransformClipboard.exe, for the .lnk
            // names here, and when any selected item qualifies. A plain text file and another
            // executable do not.
            Assert.True(menu.ShowsFor());
            Assert.True(menu.ShowsFor("TransformClipboard.exe"));
            Assert.True(menu.ShowsFor("TC notes.lnk"));
            Assert.True(menu.ShowsFor("notes.txt", "tc.lnk"));
            Assert.False(menu.ShowsFor("notes.txt"));
            Assert.False(menu.ShowsFor("Transform.exe"));
        }
    }
}
