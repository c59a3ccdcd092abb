// Stand-in for the SimpleFileBrowser asset: the open and save dialogs, answered by the host with a
// path (Pick) or a cancel (Cancel); Success and Result hold the answer.
using System.Collections;
using UnityEngine;

namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public class Filter
        {
            public readonly string name, extension;
            public Filter(string name, string extension) { this.name = name; this.extension = extension; }
        }
        public delegate void OnSuccess(string path);
        public delegate void OnCancel();

        public static bool Success { get; private set; }
        public static string Result { get; private set; }
        public static bool IsOpen { get; private set; }
        static string defaultFilter;
        static OnSuccess successCall;
        static OnCancel cancelCall;

        public static bool SetFilters(bool showAllFilesFilter, params Filter[] filters) => true;
        public static bool SetDefaultFilter(string filter) { defaultFilter = filter; return true; }

        /// <summary>
        /// This stub ignores folderMode and initialPath; the real dialog opens at initialPath and
        /// picks folders in folder mode.
        /// </summary>
        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, bool folderMode = false, string initialPath = null, string title = "Save", string saveButtonText = "Save") =>
            Show(onSuccess, onCancel, title, saveButtonText);

        static bool Show(OnSuccess onSuccess, OnCancel onCancel, string title, string button)
        {
            if (IsOpen) return false;
            IsOpen = true; Success = false; Result = null;
            successCall = onSuccess; cancelCall = onCancel;
            Engine.Report($"[file dialog] {title} ({button}{(defaultFilter == null ? "" : ", " + defaultFilter + " files")}): pick PATH or cancel");
            return true;
        }

        public static IEnumerator WaitForLoadDialog(bool folderMode = false, string initialPath = null, string title = "Load", string loadButtonText = "Select")
        {
            if (!Show(null, null, title, loadButtonText)) yield break;
            while (IsOpen) yield return null;
        }

        public static IEnumerator WaitForSaveDialog(bool folderMode = false, string initialPath = null, string title = "Save", string saveButtonText = "Save")
        {
            if (!Show(null, null, title, saveButtonText)) yield break;
            while (IsOpen) yield return null;
        }

        /// <summary>Host side: the user picks a path.</summary>
        public static void Pick(string path)
        {
            if (!IsOpen) return;
            IsOpen = false; Success = true; Result = path;
            successCall?.Invoke(path);
        }

        /// <summary>Host side: the user closes the dialog.</summary>
        public static void Cancel()
        {
            if (!IsOpen) return;
            IsOpen = false; Success = false; Result = null;
            cancelCall?.Invoke();
        }
    }
}
