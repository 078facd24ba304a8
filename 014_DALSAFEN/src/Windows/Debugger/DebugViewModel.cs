/*
 * Connects the smali editor to one DebugSession. Breakpoint view models hand their breakpoints to
 * the session. The session is started off the UI thread with the package name from the target
 * project's manifest. Each stop the session reports is passed to the UI dispatcher, where the
 * class's smali file is opened, the line is marked and its registers are shown. Resume, step,
 * detach and every new stop first clear the current mark, so this class marks at most one document
 * at a time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using LogFramework;
using SmaliDebugBridge.Constants;
using DALSAFEN.Logic.Base;
using DALSAFEN.Logic.Commands.View.Windows;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Windows.Documents.Smali;
using DALSAFEN.Windows.Documents.Smali.Debug;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Debugger
{
    /// <summary>
    /// Debugger of the main window: runs the DebugSession with the debug target project's app and
    /// shows where it stopped in the smali editor. Every member does nothing without a session.
    /// </summary>
    public class DebugViewModel : MainBaseViewModel
    {
        #region Properties

        /// <summary>
        /// Created once and kept across start and detach, so breakpoints registered before a start
        /// stay in its list and are set when it attaches.
        /// </summary>
        public DebugSession Session { get; private set; }

        /// <summary>
        /// The APK project whose app is debugged.
        /// </summary>
        public ApkProjectViewModel DebugTargetProject { get; set; }

        /// <summary>
        /// The document that shows the debugger line, or null; it is kept so the mark can be
        /// removed before another is placed.
        /// </summary>
        private SmaliDocument ActiveDocument;

        private List<SmaliRegisterViewModel> _Registers;

        /// <summary>
        /// Registers at the line the debugger stopped at.
        /// </summary>
        public List<SmaliRegisterViewModel> Registers
        {
            get { return _Registers; }
            // Each update in this class assigns a new list, so this notification is how bound
            // views learn of new registers.
            private set
            {
                _Registers = value;
                PropertyChange("Registers");
            }
        }

        #endregion

        public DebugViewModel(MainViewModel mainViewModel) : base(mainViewModel)
        {
            Session = new DebugSession();
            // Subscribed before any start, so the first stop already reaches the editor.
            Session.OnStopped += Session_OnStopped;
            Registers = new List<SmaliRegisterViewModel>();
        }

        #region Breakpoints

        public void RegisterBreakpoint(SmaliBreakpointViewModel breakpoint)
        {
            Session.AddBreakpoint(breakpoint.Breakpoint);
        }

        public void UnRegisterBreakpoint(SmaliBreakpointViewModel breakpoint)
        {
            Session.RemoveBreakpoint(breakpoint.Breakpoint);
        }

        #endregion

        #region Session control

        public async void StartDebugSession()
        {
            if (DebugTargetProject == null)
            {
                Logger.LogError("No debug target project set!", SharedConstants.DebuggerLogTag);
                return;
            }
            // Guards the package name read below; without a manifest there is nothing to look up
            // on the device.
            if (DebugTargetProject.ManifestInformation == null)
            {
                Logger.LogError("The debug target project has no package name (AndroidManifest.xml)!", SharedConstants.DebuggerLogTag);
                return;
            }

            string packageName = DebugTargetProject.ManifestInformation.PackageName;
            // adb and the connection block, so the session starts off the UI thread.
            await Task.Run(() => Session.Start(packageName));
        }

        public void DetachDebugger()
        {
            // Detach returns early when not attached, but the mark is still cleared.
            Session.Detach();
            ClearActiveDebuggerLine();
        }

        public void ResumeVMFromBreakpoint()
        {
            // The mark goes away before the VM runs on, so only the next stop is shown; it is
            // cleared even if the session was not stopped.
            ClearActiveDebuggerLine();
            Session.Resume();
        }

        public void RequestStep(StepDepth depth)
        {
            ClearActiveDebuggerLine();
            // Session.Step acts only at a breakpoint or step stop; the line is cleared in every
            // case.
            Session.Step(depth);
        }

        #endregion

        #region Editor

        private void Session_OnStopped(string classSignature, string methodName, ulong index)
        {
            // The stop comes from the session's debugger callbacks and not necessarily on the UI
            // thread, so the editor work is queued on the dispatcher without waiting for it.
            Application.Current.Dispatcher.InvokeAsync(() => ShowDebuggerLine(classSignature, methodName, index));
        }

        /// <summary>
        /// Opens the class' smali file, marks the stopped line and shows its registers.
        /// </summary>
        private async void ShowDebuggerLine(string classSignature, string methodName, ulong index)
        {
            if (DebugTargetProject == null)
                return;

            // "Lcom/example/Foo;" lives in "smali/com/example/Foo.smali".
            string filePath = $"smali/{classSignature.Substring(1, classSignature.Length - 2)}.smali";
            var fileViewModel = DebugTargetProject.DataFolderContents.GetFileViewModelFromPath(filePath);
            if (fileViewModel == null)
            {
                Logger.LogWarning("Can't find the smali file of the stop: " + filePath, SharedConstants.DebuggerLogTag);
                return;
            }

            // A file that opens as another document type gives null here, and then nothing is
            // marked.
            var document = await MainViewModel.Workspace.OpenSolutionItem(fileViewModel) as SmaliDocument;
            if (document == null)
                return;

            // The old mark is cleared only once the new document has opened.
            ClearActiveDebuggerLine();
            ActiveDocument = document;
            document.SetActiveDebuggerLine(methodName, index);
            // Registers come from the smali file view model for this method and code index, not
            // from values read from the VM.
            Registers = document.SmaliFileViewModel.GetRegistersAtLocation(methodName, index);
            MainViewModel.Parent.BringWindowToFront(DockWindowNames.Registers);
        }

        private void ClearActiveDebuggerLine()
        {
            if (ActiveDocument != null)
                ActiveDocument.ClearActiveDebuggerLine();
            ActiveDocument = null;
            Registers = new List<SmaliRegisterViewModel>();
        }

        #endregion
    }
}
