namespace ToolWrapper
{
    /// <summary>
    /// One syntax error smali reports, with its 1-based line and column.
    /// </summary>
    public class SmaliError
    {
        public int Line { get; private set; }
        public int Column { get; private set; }
        public string Message { get; private set; }

        public SmaliError(int line, int column, string message)
        {
            Line = line;
            Column = column;
            Message = message;
        }

        public override string ToString()
        {
            return string.Format("[{0},{1}]: {2}", Line, Column, Message);
        }
    }
}
