// Stand-in for the Evernote Cloud SDK for Windows and for the Evernote service, neither of which
// can be had here. The session's host names a folder on this machine that plays the account:
// user.json holds the account's user and each sub-folder is a notebook. Only the members that the
// library calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Xml.Linq;

namespace EvernoteSDK
{
    public class ENSession
    {
        private static string sharedConsumerKey;
        private static string sharedHost;
        private static string sharedPreferenceFileName;
        private static ENSession sharedSession;

        private readonly string host;
        private readonly Advanced.ENPreferencesStore preferences;

        private ENSession(string host, string preferenceFileName)
        {
            this.host = host;
            this.preferences = new Advanced.ENPreferencesStore(preferenceFileName);
        }

        // Each set drops the shared session, so the next read of SharedSession uses the new values.
        // The sign-in stand-in has no OAuth exchange, so the secret has nothing to do here.
        public static void SetSharedSessionConsumerKey(string consumerKey, string consumerSecret, string host)
        {
            sharedConsumerKey = consumerKey;
            sharedHost = host;
            sharedSession = null;
        }

        public static void SetSessionPreferenceFileName(string preferenceFileName)
        {
            sharedPreferenceFileName = preferenceFileName;
            sharedSession = null;
        }

        public static ENSession SharedSession
        {
            get
            {
                if (sharedSession == null)
                {
                    sharedSession = new ENSession(sharedHost, sharedPreferenceFileName);
                }
                return sharedSession;
            }
        }

        public bool IsAuthenticated
        {
            get { return preferences.ObjectForKey("AuthenticationToken") != null; }
        }

        // The sign-in stand-in: no browser and no password. The account's user and a new token go
        // into the preference file, so that later processes find the session signed in. A missing
        // user.json throws, as a failed sign-in does.
        public void AuthenticateToEvernote()
        {
            string userJson = File.ReadAllText(Path.Combine(host, "user.json"));
            Dictionary<string, object> values = preferences.Load();
            values["User"] = JsonSerializer.Deserialize<Evernote.EDAM.Type.User>(userJson);
            values["AuthenticationToken"] = sharedConsumerKey + ":" + Guid.NewGuid().ToString("N");
            preferences.Save(values);
        }

        public void Unauthenticate()
        {
            Dictionary<string, object> values = preferences.Load();
            values.Remove("User");
            values.Remove("AuthenticationToken");
            preferences.Save(values);
        }

        // Ordered by name so that the same index names the same notebook on every call.
        public List<ENNotebook> ListNotebooks()
        {
            string[] folders = Directory.GetDirectories(host);
            Array.Sort(folders, StringComparer.Ordinal);

            List<ENNotebook> notebooks = new List<ENNotebook>();
            foreach (string folder in folders)
            {
                notebooks.Add(new ENNotebook { Name = Path.GetFileName(folder) });
            }
            return notebooks;
        }

        // Writes the note into its notebook's folder as one Evernote export (.enex) file.
        public void UploadNote(ENNote note, ENNotebook notebook)
        {
            XElement noteElement = new XElement("note", new XElement("title", note.Title), new XElement("content", new XCData(note.Content.Enml)));
            foreach (ENResource resource in note.Resources)
            {
                // An image has no file name, so its attributes stay empty.
                noteElement.Add(new XElement("resource",
                    new XElement("data", new XAttribute("encoding", "base64"), Convert.ToBase64String(resource.Data)),
                    new XElement("mime", resource.MimeType),
                    new XElement("resource-attributes", resource.Filename == null ? null : new XElement("file-name", resource.Filename))));
            }
            new XDocument(new XElement("en-export", noteElement)).Save(Path.Combine(host, notebook.Name, Guid.NewGuid() + ".enex"));
        }
    }

    public class ENNotebook
    {
        public string Name { get; set; }
    }

    public class ENNote
    {
        public string Title { get; set; }
        public ENNoteContent Content { get; set; }
        public List<ENResource> Resources { get; } = new List<ENResource>();
    }

    public class ENNoteContent
    {
        internal string Enml { get; private set; }

        public static ENNoteContent NoteContentWithString(string text)
        {
            ENNoteContent content = new ENNoteContent();
            content.Enml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                         + "<!DOCTYPE en-note SYSTEM \"http://xml.evernote.com/pub/enml2.dtd\">\n"
                         + new XElement("en-note", text).ToString();
            return content;
        }
    }

    public class ENResource
    {
        public ENResource(byte[] data, string mimeType, string filename = null)
        {
            Data = data;
            MimeType = mimeType;
            Filename = filename;
        }

        public byte[] Data { get; }
        public string MimeType { get; }
        public string Filename { get; }
    }

    public class ENAuthExpiredException : Exception
    {
    }
}

namespace EvernoteSDK.Advanced
{
    // Keeps key -> object in one file; DataContractSerializer with User as a known type gives each
    // value back with its own type.
    public class ENPreferencesStore
    {
        private static readonly DataContractSerializer Serializer =
            new DataContractSerializer(typeof(Dictionary<string, object>), new Type[] { typeof(Evernote.EDAM.Type.User) });

        private readonly string fileName;

        public ENPreferencesStore(string fileName)
        {
            this.fileName = fileName;
        }

        public object ObjectForKey(string key)
        {
            object value;
            return Load().TryGetValue(key, out value) ? value : null;
        }

        internal void Save(Dictionary<string, object> values)
        {
            using (FileStream stream = File.Create(fileName))
            {
                Serializer.WriteObject(stream, values);
            }
        }

        internal Dictionary<string, object> Load()
        {
            if (!File.Exists(fileName))
            {
                return new Dictionary<string, object>();
            }
            using (FileStream stream = File.OpenRead(fileName))
            {
                return (Dictionary<string, object>)Serializer.ReadObject(stream);
            }
        }
    }
}

namespace Evernote.EDAM.Type
{
    public class User
    {
        public string Name { get; set; }
        public string Username { get; set; }
    }
}

namespace Evernote.EDAM.Error
{
    public class EDAMUserException : Exception
    {
    }
}
