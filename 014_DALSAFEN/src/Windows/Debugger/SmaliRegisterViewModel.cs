namespace DALSAFEN.Windows.Debugger
{
    /// <summary>
    /// A register (local variable) and its value at the location the debugger stopped at.
    /// </summary>
    public class SmaliRegisterViewModel
    {
        public string Name { get; private set; }

        public string Value { get; private set; }

        public SmaliRegisterViewModel(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
