using System;
using System.Collections.Generic;
using System.Linq;
using LogFramework;
using SmaliDebugBridge;
using SmaliDebugBridge.Constants;
using SmaliDebugBridge.Data;
using SmaliDebugBridge.DeviceBridge;
using ToolWrapper;

namespace DALSAFEN.Windows.Debugger
{
    /// <summary>
    /// One debug session with an app on the attached device: forwards its JDWP port through adb,
    /// connects the SmaliDebugger, keeps the registered breakpoints set in the VM and reports where
    /// the VM stopped. It holds no WPF types; DebugViewModel shows the stops in the editor.
    /// </summary>
    public class DebugSession
    {
        #region Properties

        /// <summary>
        /// Local port that adb forwards to the app's JDWP port, the port DDMS gives the selected VM.
        /// </summary>
        public const int DebugPort = 8700;

        /// <summary>
        /// Registered breakpoints; they are set in the VM when the session connects.
        /// </summary>
        public List<SmaliBreakpoint> Breakpoints { get; private set; }

        internal DebuggerState State { get; private set; }

        /// <summary>
        /// Local port forwarded to the app's JDWP port, 0 when no forward is set.
        /// </summary>
        public int Port { get; private set; }

        private long StoppedThreadID;
        private CodeLocation StoppedLocation;
        private int ExceptionRequestID;

        /// <summary>
        /// Raised when the VM stops at a breakpoint, after a step or on an uncaught exception,
        /// with the class signature ("Lpkg/Cls;"), the method as name and signature ("run(I)V")
        /// and the code index.
        /// </summary>
        public event Action<string, string, ulong> OnStopped;

        #endregion

        public DebugSession()
        {
            Breakpoints = new List<SmaliBreakpoint>();
            State = DebuggerState.NotAttached;
        }

        #region Session

        /// <summary>
        /// Attaches to the debuggable process of the package on the first attached device.
        /// </summary>
        public bool Start(string packageName)
        {
            if (State != DebuggerState.NotAttached)
            {
                Logger.LogWarning("Debugger is already attached!", SharedConstants.DebuggerLogTag);
                return false;
            }

            DebugDevice device = DeviceManager.GetAttachedDevices().FirstOrDefault(d => d.Status == DeviceStatus.Device);
            if (device == null)
            {
                Logger.LogError("No device attached to debug on!", SharedConstants.DebuggerLogTag);
                return false;
            }

            DebugApp app = device.GetDebugApps().FirstOrDefault(a => a.PackageName == packageName);
            if (app == null)
            {
                Logger.LogError($"App '{packageName}' isn't running as a debuggable process on '{device.Name}'!", SharedConstants.DebuggerLogTag);
                return false;
            }

            return Attach(app.ProcessID);
        }

        /// <summary>
        /// Forwards the local debug port to the process' JDWP port, connects and sets the breakpoints.
        /// </summary>
        public bool Attach(string processID)
        {
            Port = DebugPort;
            if (!ADBTool.Execute($"forward tcp:{Port} jdwp:{processID}"))
            {
                Logger.LogError("Forwarding the JDWP port failed!", SharedConstants.DebuggerLogTag);
                Port = 0;
                return false;
            }

            SmaliDebugger.OnLogMessage += SmaliDebugger_OnLogMessage;
            SmaliDebugger.Initialize();
            if (!SmaliDebugger.Connect(Port))
            {
                Logger.LogError("Can't connect to the app's VM!", SharedConstants.DebuggerLogTag);
                SmaliDebugger.OnLogMessage -= SmaliDebugger_OnLogMessage;
                RemoveForward();
                return false;
            }
            SmaliDebugger.ReadVariableIDSizes();

            SmaliDebugger.OnBreakpointHit += SmaliDebugger_OnBreakpointHit;
            SmaliDebugger.OnStepHit += SmaliDebugger_OnStepHit;
            SmaliDebugger.OnException += SmaliDebugger_OnException;
            ExceptionRequestID = SmaliDebugger.RegisterExceptionHandler();

            State = DebuggerState.Attached;
            foreach (SmaliBreakpoint breakpoint in Breakpoints.ToList())
            {
                SetBreakpoint(breakpoint);
            }

            // An app that waits for its debugger is suspended until now.
            SmaliDebugger.ResumeVM();
            Logger.LogSuccess($"Debugger attached to process {processID} on port {Port}", SharedConstants.DebuggerLogTag);
            return true;
        }

        /// <summary>
        /// Clears the requests, disconnects and removes the port forward.
        /// </summary>
        public void Detach()
        {
            if (State == DebuggerState.NotAttached)
                return;

            foreach (SmaliBreakpoint breakpoint in Breakpoints.Where(b => b.RequestID > 0))
            {
                SmaliDebugger.ClearEvent(EventKind.Breakpoint, breakpoint.RequestID);
                breakpoint.RequestID = 0;
            }
            if (ExceptionRequestID > 0)
                SmaliDebugger.ClearEvent(EventKind.Exception, ExceptionRequestID);

            SmaliDebugger.OnBreakpointHit -= SmaliDebugger_OnBreakpointHit;
            SmaliDebugger.OnStepHit -= SmaliDebugger_OnStepHit;
            SmaliDebugger.OnException -= SmaliDebugger_OnException;

            // A VM left suspended at a stop runs on once its debugger is gone.
            SmaliDebugger.Disconnect();
            SmaliDebugger.OnLogMessage -= SmaliDebugger_OnLogMessage;
            RemoveForward();

            State = DebuggerState.NotAttached;
            Logger.Log("Debugger detached", tag: SharedConstants.DebuggerLogTag);
        }

        /// <summary>
        /// Resumes the VM when it stopped; otherwise does nothing.
        /// </summary>
        public void Resume()
        {
            if (State != DebuggerState.BreakpointHit && State != DebuggerState.UnhandledExceptionOccured)
                return;

            State = DebuggerState.Attached;
            SmaliDebugger.ResumeVM();
        }

        /// <summary>
        /// Steps the stopped thread by one instruction into or over calls, then resumes.
        /// </summary>
        public void Step(StepDepth depth)
        {
            if (State != DebuggerState.BreakpointHit)
                return;

            SmaliDebugger.RequestStep(StoppedThreadID, StepSize.Min, depth);
            Resume();
        }

        #endregion

        #region Breakpoints

        public void AddBreakpoint(SmaliBreakpoint breakpoint)
        {
            Breakpoints.Add(breakpoint);
            if (State != DebuggerState.NotAttached)
                SetBreakpoint(breakpoint);
        }

        public void RemoveBreakpoint(SmaliBreakpoint breakpoint)
        {
            Breakpoints.Remove(breakpoint);
            if (State != DebuggerState.NotAttached && breakpoint.RequestID > 0)
                SmaliDebugger.ClearEvent(EventKind.Breakpoint, breakpoint.RequestID);
            breakpoint.RequestID = 0;
        }

        private void SetBreakpoint(SmaliBreakpoint breakpoint)
        {
            JavaClass javaClass = SmaliDebugger.GetClasses().FirstOrDefault(c => c.Signature == breakpoint.ClassSignature);
            if (javaClass == null)
            {
                Logger.LogWarning($"Class '{breakpoint.ClassSignature}' isn't loaded, breakpoint not set!", SharedConstants.DebuggerLogTag);
                return;
            }

            // The smali method name is the name followed by the signature, e.g. "run(I)V".
            int signatureStart = breakpoint.MethodName.IndexOf('(');
            string name = signatureStart < 0 ? breakpoint.MethodName : breakpoint.MethodName.Substring(0, signatureStart);
            string signature = signatureStart < 0 ? null : breakpoint.MethodName.Substring(signatureStart);

            JavaMethod method = SmaliDebugger.GetDirectMethods(javaClass.ReferenceTypeID)
                .FirstOrDefault(m => m.Name == name && (signature == null || m.Signature == signature));
            if (method == null)
            {
                Logger.LogWarning($"Method '{breakpoint.MethodName}' not found in '{breakpoint.ClassSignature}', breakpoint not set!", SharedConstants.DebuggerLogTag);
                return;
            }

            breakpoint.RequestID = SmaliDebugger.SetBreakpoint(new CodeLocation(javaClass.TypeTag, javaClass.ReferenceTypeID, method.MethodID, breakpoint.Index));
        }

        #endregion

        #region Registers

        /// <summary>
        /// Names and values of the variables of the top frame that are live at the stop.
        /// </summary>
        public List<KeyValuePair<string, string>> GetVariablesAtStop()
        {
            var result = new List<KeyValuePair<string, string>>();
            if (State != DebuggerState.BreakpointHit && State != DebuggerState.UnhandledExceptionOccured)
                return result;

            JavaFrame frame = SmaliDebugger.GetFrames(StoppedThreadID, 0, 1).FirstOrDefault();
            if (frame == null)
                return result;

            List<JavaLocalVariable> variables = SmaliDebugger.GetVariableTable(StoppedLocation.ClassID, StoppedLocation.MethodID)
                .Where(v => (ulong)v.StartCodeIndex <= StoppedLocation.Index && StoppedLocation.Index < (ulong)v.EndCodeIndex).ToList();
            if (variables.Count == 0)
                return result;

            // A JDWP value tag is the first character of the type signature.
            List<JavaValue> values = SmaliDebugger.GetValues(StoppedThreadID, frame.ID, variables.Select(v => v.Slot).ToList(),
                variables.Select(v => (Tag)v.Signature[0]).ToList());

            for (int i = 0; i < variables.Count && i < values.Count; i++)
            {
                values[i].LoadActualData();
                result.Add(new KeyValuePair<string, string>(variables[i].Name, values[i].ToString()));
            }
            return result;
        }

        #endregion

        #region Events

        private void SmaliDebugger_OnBreakpointHit(int requestID, long threadID, CodeLocation location)
        {
            Stopped(threadID, location, DebuggerState.BreakpointHit);
        }

        private void SmaliDebugger_OnStepHit(int requestID, long threadID, CodeLocation location)
        {
            // A step request stays active until cleared, and a thread takes only one at a time.
            SmaliDebugger.ClearEvent(EventKind.SingleStep, requestID);
            Stopped(threadID, location, DebuggerState.BreakpointHit);
        }

        private void SmaliDebugger_OnException(int requestID, long threadID, JavaException exception)
        {
            Logger.LogError($"Unhandled exception in thread {threadID} at {exception.Location}", SharedConstants.DebuggerLogTag);
            Stopped(threadID, exception.Location, DebuggerState.UnhandledExceptionOccured);
        }

        private void SmaliDebugger_OnLogMessage(string msg)
        {
            Logger.Log(msg, tag: SharedConstants.DebuggerLogTag);
        }

        private void Stopped(long threadID, CodeLocation location, DebuggerState state)
        {
            StoppedThreadID = threadID;
            StoppedLocation = location;
            State = state;

            JavaClass javaClass = SmaliDebugger.GetClass(location.ClassID);
            JavaMethod method = SmaliDebugger.GetMethod(location.ClassID, location.MethodID);
            if (javaClass == null || method == null)
            {
                Logger.LogError($"Can't resolve stop location: {location}", SharedConstants.DebuggerLogTag);
                return;
            }

            Logger.Log($"Stopped in {javaClass.Signature}->{method.Name}{method.Signature} at index {location.Index}", tag: SharedConstants.DebuggerLogTag);
            OnStopped?.Invoke(javaClass.Signature, method.Name + method.Signature, location.Index);
        }

        #endregion

        #region Helpers

        private void RemoveForward()
        {
            ADBTool.Execute($"forward --remove tcp:{Port}");
            Port = 0;
        }

        #endregion
    }
}
