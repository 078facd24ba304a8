namespace DALSAFEN.Windows.Documents.Smali
{
    /// <summary>
    /// A register of a smali method at a code location, as listed by
    /// SmaliFileViewModel.GetRegistersAtLocation.
    /// </summary>
    public class SmaliRegisterViewModel
    {
    }
}
