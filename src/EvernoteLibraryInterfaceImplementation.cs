/*
 * Lets a COM client post notes to Evernote, list notebooks, sign out and read the stored user
 * name, all through the Evernote SDK's shared session. The three session methods first write the
 * consumer key, secret, host and preference file name into static session settings, then use
 * ENSession.SharedSession, so these values are process-wide and each call's settings replace the
 * last. Sign-in runs only when the session reports it is not authenticated. EvernoteGetUserName
 * reads the named preference file directly and never touches the session. Results come back as
 * plain strings and booleans, so COM clients need no SDK types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace EvernoteLibrary
{
    /// <summary>
    /// The fixed Guid is the interface's COM identity, and clients compiled against it depend on it
    /// staying the same.
    /// </summary>
    [Guid("1A6B8EF3-9E98-1CE7-8138-075CB4BC3E97")]
    public interface IEvernoteLibraryInterface
    {
        /// <summary>
        /// nNoteBook is a zero-based index into the notebook list fetched inside the call. An empty
        /// attachment or image path leaves that resource out.
        /// </summary>
        bool EvernoteOperation(String sessionConsumerKey, String sessionConsumerSecret, String sessionHost, String preferenceFileName, int nNoteBook, String noteTitle, String noteContent, String imageFilePath, String attachFilePath, String attachFileName);
        String EvernoteGetNotebookList(String sessionConsumerKey, String sessionConsumerSecret, String sessionHost, String preferenceFileName);
        bool EvernoteUnauthenticate(String sessionConsumerKey, String sessionConsumerSecret, String sessionHost, String preferenceFileName);
        String EvernoteGetUserName(String preferenceFileName);
    }

    /// <summary>
    /// The class Guid is the COM class identity that clients use to create this object.
    /// </summary>
    [Guid("2E278E8C-E9A4-5359-9097-153B1FD35CF4")]
    public class EvernoteLibraryInterfaceImplementation : IEvernoteLibraryInterface
    {
        /// <summary>
        /// Returns the stored account's display name, or its username if the name is null or empty.
        /// It returns an empty string when no user is stored or both fields are empty.
        /// </summary>
        public string EvernoteGetUserName(String preferenceFileName)
        {
            string retVal = "";

            // The stored object is cast directly, so a value under "User" of another type throws
            // InvalidCastException to the caller.
            Evernote.EDAM.Type.User user = (Evernote.EDAM.Type.User)new EvernoteSDK.Advanced.ENPreferencesStore(preferenceFileName).ObjectForKey("User");

            if (user != null)
            {
                if (user.Name != null && user.Name.Length > 0)
                {
                    retVal = user.Name;
                }
                else if (user.Username != null && user.Username.Length > 0)
                {
                    retVal = user.Username;
                }
            }

            return retVal;
        }

        public bool EvernoteUnauthenticate(String sessionConsumerKey, String sessionConsumerSecret, String sessionHost, String preferenceFileName)
        {
            EvernoteSDK.ENSession.SetSharedSessionConsumerKey(sessionConsumerKey,
                                                              sessionConsumerSecret,
                                                              sessionHost);
            EvernoteSDK.ENSession.SetSessionPreferenceFileName(preferenceFileName);

            bool isAuthenticated = EvernoteSDK.ENSession.SharedSession.IsAuthenticated;

            // Any exception from Unauthenticate is reported only as false, and its message is not
            // passed back.
            try
            {
                EvernoteSDK.ENSession.SharedSession.Unauthenticate();
            }
            catch (Exception exn)
            {
                string err = exn.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns each notebook name followed by "-^!^-". Two notebooks A and B give
        /// "A-^!^-B-^!^-", and no notebooks give "", so splitting on the separator leaves a
        /// trailing empty entry.
        /// </summary>
        public String EvernoteGetNotebookList(String sessionConsumerKey, String sessionConsumerSecret, String sessionHost, String preferenceFileName)
        {
            EvernoteSDK.ENSession.SetSharedSessionConsumerKey(sessionConsumerKey,
                                                              sessionConsumerSecret,
                                                              sessionHost);
            EvernoteSDK.ENSession.SetSessionPreferenceFileName(preferenceFileName);

            // Nothing here catches: an error in sign-in or in the listing reaches the COM caller,
            // which could not tell an empty or partial list from a real one.
            if (!EvernoteSDK.ENSession.SharedSession.IsAuthenticated)
            {
                EvernoteSDK.ENSession.SharedSession.AuthenticateToEvernote();
            }

            List<EvernoteSDK.ENNotebook> notebooks;
            String retVal = "";

            notebooks = EvernoteSDK.ENSession.SharedSession.ListNotebooks();

            foreach (EvernoteSDK.ENNotebook notebook in notebooks)
            {
                retVal += notebook.Name + "-^!^-";
            }

            return retVal;
        }

        public bool EvernoteOperation(String sessionConsumerKey, String sessionConsumerSecret, String sessionHost, String preferenceFileName, int nNoteBook, String noteTitle, String noteContent, String imageFilePath, String attachFilePath, String attachFileName)
        {
            EvernoteSDK.ENSession.SetSharedSessionConsumerKey(sessionConsumerKey, 
                                                              sessionConsumerSecret, 
                                                              sessionHost);
            EvernoteSDK.ENSession.SetSessionPreferenceFileName(preferenceFileName);

            // Sign-in runs outside the try block, so a sign-in failure throws to the COM caller
            // instead of returning false.
            if (!EvernoteSDK.ENSession.SharedSession.IsAuthenticated)
            {
                EvernoteSDK.ENSession.SharedSession.AuthenticateToEvernote();
            }

            try
            {
                // The list is fetched on every call and indexed by nNoteBook at upload. An index
                // outside 0 to Count-1 throws ArgumentOutOfRangeException, which the general catch
                // turns into false.
                List<EvernoteSDK.ENNotebook> books = EvernoteSDK.ENSession.SharedSession.ListNotebooks();
                EvernoteSDK.ENNote note = new EvernoteSDK.ENNote();

                note.Title = noteTitle;
                note.Content = EvernoteSDK.ENNoteContent.NoteContentWithString(noteContent);

                // A null path throws NullReferenceException here, which also ends as false, while
                // an empty string skips the attachment.
                if (attachFilePath.Length > 0)
                {
                    // The attachment gets MIME type "application/twdx" and keeps the caller's file
                    // name. The image below gets "image/png" and no name.
                    EvernoteSDK.ENResource attachRes = new EvernoteSDK.ENResource(StreamFile(attachFilePath), "application/twdx", attachFileName);
                    note.Resources.Add(attachRes);
                }

                if (imageFilePath.Length > 0)
                {
                    EvernoteSDK.ENResource imageRes = new EvernoteSDK.ENResource(StreamFile(imageFilePath), "image/png");
                    note.Resources.Add(imageRes);
                }

                EvernoteSDK.ENSession.SharedSession.UploadNote(note, books[nNoteBook]);
            }
            catch (Evernote.EDAM.Error.EDAMUserException exn)
            {
                string err = exn.Message;
                return false;
            }
            catch (EvernoteSDK.ENAuthExpiredException exn)
            {
                string err = exn.Message;
                return false;
            }
            catch (Exception exn)
            {
                string err = exn.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the whole file into one in-memory array. A missing file throws
        /// FileNotFoundException, which EvernoteOperation turns into false.
        /// </summary>
        private static byte[] StreamFile(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            // Files larger than int.MaxValue bytes make Convert throw OverflowException.
            byte[] resourceData = new byte[Convert.ToInt32(fs.Length)];
            fs.Read(resourceData, 0, Convert.ToInt32(fs.Length));
            fs.Close();
            return resourceData;
        }
    }
}
