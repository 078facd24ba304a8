namespace DALSAFEN.Windows.Debugger
{
    /// <summary>
    /// Class contains data about a breakpoint
    /// </summary>
    public class SmaliBreakpoint
    {
        /// <summary>
        /// Full class name
        /// </summary>
        public string ClassSignature { get; private set; }

        /// <summary>
        /// The name of the method to set the breakpoint in
        /// </summary>
        public string MethodName { get; private set; }

        /// <summary>
        /// index of the instruction to set the breakpoint at
        /// </summary>
        public ulong Index { get; private set; }

        /// <summary>
        /// Id of this breakpoint request
        /// </summary>
        public int RequestID { get; set; }

        /// <summary>
        /// Construnctor for a breakpoint
        /// </summary>
        /// <param name="signature">Smali class signature</param>
        /// <param name="methodName">method name</param>
        /// <param name="index">index in the method</param>
        public SmaliBreakpoint(string signature, string methodName, ulong index)
        {
            // The values are fixed after construction; only RequestID is settable.
            ClassSignature = signature;
            MethodName = methodName;
            // Index is unsigned, so a negative instruction index cannot be stored.
            Index = index;
        }
    }
}
