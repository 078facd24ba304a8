using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Documents.Smali.Debug
{
    /// <summary>
    /// Model of a breakpoint view
    /// </summary>
    public class SmaliBreakpointViewModel
    {
        /// <summary>
        /// SmaliDocument that this breakpoint is in
        /// </summary>
        public SmaliDocument Parent { get; private set; }

        /// <summary>
        /// Line number that is breakpoint belongs to
        /// </summary>
        public int LineNumber { get; private set; }

        /// <summary>
        /// The actual instance of this breakpoint
        /// </summary>
        public DALSAFEN.Windows.Debugger.SmaliBreakpoint Breakpoint { get; private set; }

        /// <summary>
        /// Single constructor
        /// </summary>
        /// <param name="parent">Parent SmaliDocument</param>
        /// <param name="lineNumber">the line number to add or remove the break point at</param>
        /// <param name="breakpoint">The breakpoint instance</param>
        public SmaliBreakpointViewModel(SmaliDocument parent, int lineNumber, DALSAFEN.Windows.Debugger.SmaliBreakpoint breakpoint)
        {
            Parent = parent;
            // The line number is fixed; the margin matches breakpoints by it, so edits that move
            // the line do not move the breakpoint.
            LineNumber = lineNumber;
            Breakpoint = breakpoint;
        }

        /// <summary>
        /// Register breakpoint in the Debugger object
        /// </summary>
        public void Register()
        {
            // Uses the global main view model, so it must be created before any breakpoint is
            // registered.
            MainViewModel.Instance.Debug.RegisterBreakpoint(this);
        }

        /// <summary>
        /// Unregister breakpoint in the Debugger object
        /// </summary>
        public void Unregister()
        {
            // Called by the margin before the view model is dropped from its list, so the debugger
            // sees the removal first.
            MainViewModel.Instance.Debug.UnRegisterBreakpoint(this);
        }
    }
}
