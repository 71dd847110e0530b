/*
 * Checks TempFileManager's temporary files and the copy and delete helpers in FileUtils against
 * real files under the temp directory.
 */
using System;
using System.IO;
using Toolkit;
using Xunit;

namespace TransformClipboard.Tests
{
    public class FileTests
    {
        [Fact]
        public void DebugDumpIsWrittenAndReset()
        {
            // The file name starts with the prefix and an underscore, the extension is given
            // without its dot, and the content is written as passed. Reset then removes the file.
            var file = TempFileManager.Instance.NewTempFile("TCDump", "txt", "[Debug] Loaded");
            Assert.Equal("[Debug] Loaded", File.ReadAllText(file));
            Assert.StartsWith("TCDump_", Path.GetFileName(file));
            Assert.Equal(".txt", Path.GetExtension(file));

            TempFileManager.Instance.Reset();
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void XCopyCopiesANestedTree()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var source = Directory.CreateDirectory(Path.Combine(root, "source"));
            try
            {
                File.WriteAllText(Path.Combine(source.FullName, "TransformClipboard.exe.config"), "config");
                Directory.CreateDirectory(Path.Combine(source.FullName, "Transformers", "Transmogrifiers"));
                File.WriteAllText(Path.Combine(source.FullName, "Transformers", "Groups.xml"), "groups");
                File.WriteAllText(Path.Combine(source.FullName, "Transformers", "Transmogrifiers", "Mine.json"), "mine");
                var target = Path.Combine(root, "target");

                // XCopy creates the missing target and returns 3. Only the files count: one at the
                // root, one in Transformers and one in Transmogrifiers. The folder structure comes
                // across as well.
                Assert.Equal(3, FileUtils.XCopy(source.FullName, target, null));
                Assert.Equal("groups", File.ReadAllText(Path.Combine(target, "Transformers", "Groups.xml")));
                Assert.Equal("mine", File.ReadAllText(Path.Combine(target, "Transformers", "Transmogrifiers", "Mine.json")));

                // TryDelete returns true when it removes the file and false on the second call,
                // when the file is already gone.
                Assert.True(FileUtils.TryDelete(Path.Combine(target, "TransformClipboard.exe.config")));
                Assert.False(FileUtils.TryDelete(Path.Combine(target, "TransformClipboard.exe.config")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
