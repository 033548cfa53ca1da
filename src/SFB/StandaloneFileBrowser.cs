/*
 * Exposes static open-file, open-folder and save-file dialog calls that forward to one platform
 * wrapper, which the static constructor creates as the Windows implementation. The overloads that
 * take one extension string wrap it in an unnamed ExtensionFilter, or pass null when it is empty,
 * and then call the array overload, so every file dialog goes through one path. ExtensionFilter
 * pairs a display name with its extension list. WindowWrapper lets a raw window handle be passed
 * where a Windows Forms owner window is expected.
 */
using System;
using Ionic.Zip;
using System.Windows.Forms;

#region data structures

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        /// <summary>
        /// params lets callers list extensions inline; for example, new ExtensionFilter("Images",
        /// "png", "jpg") gives an Extensions array of length 2.
        /// </summary>
        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }
    public class WindowWrapper: IWin32Window
    {
	    private IntPtr _hwnd;

	    public WindowWrapper (IntPtr handle) { _hwnd = handle; }

	    public IntPtr Handle {
		    get { return _hwnd; }
	    }
    }
}

#endregion

namespace SFB
{
    public class StandaloneFileBrowser
    {
        /// <summary>
        /// Set once in the static constructor before any static method runs, and shared by all
        /// calls.
        /// </summary>
        static IStandaloneFileBrowser _platformWrapper = null;

        static StandaloneFileBrowser()
        {
            _platformWrapper = new StandaloneFileBrowserWindows();
        }

        public static string[] OpenFilePanel(string title,
                                             string directory,
                                             string extension,
                                             bool multiselect)
        {
            // Example: "txt" becomes one filter named "" with Extensions {"txt"}, while "" or null
            // becomes a null filter array.
            var extensions = string.IsNullOrEmpty(extension) ? null : new[] { new SFB.ExtensionFilter("", extension) };
            return OpenFilePanel(title, directory, extensions, multiselect);
        }

        public static string[] OpenFilePanel(string title,
                                             string directory,
                                             SFB.ExtensionFilter[] extensions,
                                             bool multiselect)
        {
            return _platformWrapper.OpenFilePanel(title, directory, extensions, multiselect);
        }

        public static string[] OpenFolderPanel(string title,
                                               string directory,
                                               bool multiselect)
        {
            return _platformWrapper.OpenFolderPanel(title, directory, multiselect);
        }

        public static string SaveFilePanel(string title,
                                           string directory,
                                           string defaultName,
                                           string extension)
        {
            // Same wrapping as the open overload, so an empty extension passes a null filter array
            // to the wrapper.
            var extensions = string.IsNullOrEmpty(extension) ? null : new[] { new SFB.ExtensionFilter("", extension) };
            return SaveFilePanel(title, directory, defaultName, extensions);
        }

        public static string SaveFilePanel(string title,
                                           string directory,
                                           string defaultName,
                                           SFB.ExtensionFilter[] extensions)
        {
            return _platformWrapper.SaveFilePanel(title,directory,defaultName,extensions);
        }
    }
}
