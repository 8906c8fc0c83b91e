using System;

namespace EvernoteLibrary
{
    /// <summary>
    /// Stand-in for the COM host, which does not exist here: it creates the library's class through
    /// its COM interface, calls one method per command and prints what that method returns.
    /// </summary>
    public class Program
    {
        public static int Main(String[] args)
        {
            IEvernoteLibraryInterface library = new EvernoteLibraryInterfaceImplementation();

            switch (args.Length > 0 ? args[0] : "")
            {
                case "notebooks":
                    Console.WriteLine(library.EvernoteGetNotebookList(args[1], args[2], args[3], args[4]));
                    return 0;
                case "upload":
                    Console.WriteLine(library.EvernoteOperation(args[1], args[2], args[3], args[4], Int32.Parse(args[5]), args[6], args[7], args[8], args[9], args[10]));
                    return 0;
                case "user":
                    Console.WriteLine(library.EvernoteGetUserName(args[1]));
                    return 0;
                case "signout":
                    Console.WriteLine(library.EvernoteUnauthenticate(args[1], args[2], args[3], args[4]));
                    return 0;
                default:
                    Console.Error.WriteLine("usage: notebooks|upload|user|signout, with the interface's arguments (see README.md)");
                    return 1;
            }
        }
    }
}
