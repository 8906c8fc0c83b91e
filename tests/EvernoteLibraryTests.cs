using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace EvernoteLibrary.Tests
{
    // One class, because the SDK's shared session is process-wide and xunit runs the tests of one
    // class one after another.
    public class EvernoteLibraryTests : IDisposable
    {
        private readonly IEvernoteLibraryInterface library = new EvernoteLibraryInterfaceImplementation();
        private readonly string root = Directory.CreateTempSubdirectory().FullName;
        private readonly string host;
        private readonly string prefs;

        public EvernoteLibraryTests()
        {
            host = Path.Combine(root, "account");
            prefs = Path.Combine(root, "prefs.xml");
            // Ordinal sorting puts Home before Work, so index 0 is Home and index 1 is Work.
            Directory.CreateDirectory(Path.Combine(host, "Work"));
            Directory.CreateDirectory(Path.Combine(host, "Home"));
            File.WriteAllText(Path.Combine(host, "user.json"), "{\"Name\": \"Ann Lee\", \"Username\": \"ann\"}");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string Notebooks()
        {
            // Listing also signs in when needed, as the user-name checks after it show.
            return library.EvernoteGetNotebookList("key", "secret", host, prefs);
        }

        private bool Upload(int nNoteBook, string attachFilePath, string imageFilePath)
        {
            // The image path comes before the attachment path here; "a < b" checks that the body
            // is escaped into ENML.
            return library.EvernoteOperation("key", "secret", host, prefs, nNoteBook, "Plan", "a < b", imageFilePath, attachFilePath, "plan.twdx");
        }

        private string[] NotesIn(string notebook)
        {
            return Directory.GetFiles(Path.Combine(host, notebook), "*.enex");
        }

        [Fact]
        public void NotebookListSignsInAndNamesEachNotebookInOrder()
        {
            // Names are joined by "-^!^-" with a trailing separator, so no notebooks gives "".
            Assert.Equal("Home-^!^-Work-^!^-", Notebooks());
            Assert.Equal("Ann Lee", library.EvernoteGetUserName(prefs));

            Directory.Delete(Path.Combine(host, "Home"));
            Directory.Delete(Path.Combine(host, "Work"));
            Assert.Equal("", Notebooks());
        }

        [Fact]
        public void UploadWritesTheNoteWithItsResourcesIntoTheIndexedNotebook()
        {
            byte[] attachment = new byte[] { 0, 1, 2, 255 };
            string file = Path.Combine(root, "plan.bin");
            File.WriteAllBytes(file, attachment);

            // One file serves as both image and attachment; index 1 picks Work.
            Assert.True(Upload(1, file, file));

            Assert.Empty(NotesIn("Home"));
            XElement note = XDocument.Load(NotesIn("Work").Single()).Root.Element("note");
            Assert.Equal("Plan", note.Element("title").Value);
            Assert.Contains("<en-note>a &lt; b</en-note>", note.Element("content").Value);
            XElement[] resources = note.Elements("resource").ToArray();
            // The attachment is the first resource and the image the second.
            Assert.Equal("application/twdx", resources[0].Element("mime").Value);
            Assert.Equal("plan.twdx", resources[0].Element("resource-attributes").Element("file-name").Value);
            Assert.Equal(attachment, Convert.FromBase64String(resources[0].Element("data").Value));
            Assert.Equal("image/png", resources[1].Element("mime").Value);
        }

        [Fact]
        public void UserNamePrefersNameThenUsernameThenEmpty()
        {
            // With no preference file yet, the user name is "".
            Assert.Equal("", library.EvernoteGetUserName(prefs));

            File.WriteAllText(Path.Combine(host, "user.json"), "{\"Name\": \"\", \"Username\": \"ann\"}");
            // This is the test's first sign-in, so it uses the edited user.json, whose empty Name
            // falls back to Username.
            Notebooks();
            Assert.Equal("ann", library.EvernoteGetUserName(prefs));
        }

        [Fact]
        public void SignOutForgetsTheUser()
        {
            Notebooks();

            Assert.True(library.EvernoteUnauthenticate("key", "secret", host, prefs));
            Assert.Equal("", library.EvernoteGetUserName(prefs));
        }

        [Fact]
        public void UploadFailsWithoutWritingForABadIndexOrANullPath()
        {
            // Index 5 is past the two notebooks, and a null attachment path fails; neither writes
            // a note.
            Assert.False(Upload(5, "", ""));
            Assert.False(Upload(0, null, ""));
            Assert.Empty(NotesIn("Home").Concat(NotesIn("Work")));

            // Empty paths are accepted and add no resources.
            Assert.True(Upload(0, "", ""));
            Assert.Empty(XDocument.Load(NotesIn("Home").Single()).Descendants("resource"));
        }

        [Fact]
        public void SignInAndLaterFailuresReachTheCaller()
        {
            File.Move(Path.Combine(host, "user.json"), Path.Combine(root, "user.json"));
            // The sign-in's FileNotFoundException reaches the caller.
            Assert.Throws<FileNotFoundException>(() => Notebooks());

            File.Move(Path.Combine(root, "user.json"), Path.Combine(host, "user.json"));
            Notebooks();
            Directory.Delete(host, true);
            // Once signed in, listing a deleted account throws DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => Notebooks());
        }
    }
}
