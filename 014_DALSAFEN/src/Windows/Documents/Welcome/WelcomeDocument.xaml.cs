/*
 * Welcome document tab that keeps the main view model it is given, reports a fixed name, and asks
 * the workspace to drop it when closed.
 */
namespace DALSAFEN.Windows.Documents.Welcome
{
  #region Using Directives

  using System.Windows;

  using DALSAFEN.Windows.Documents.Base;
  using DALSAFEN.Windows.MainWindow.ViewModel;

  #endregion

  public partial class WelcomeDocument : BaseDocument
  {
    #region Constructor

    public WelcomeDocument(MainViewModel mainViewModel)
    {
      // Kept so CloseDocument can reach the workspace later.
      this.MainViewModel = mainViewModel;

      this.InitializeComponent();
    }

    #endregion

    #region Properties

    #region MainViewModel

    private MainViewModel MainViewModel { get; set; }

    #endregion

    #region Override Methods

    public override string GetDocumentName()
    {
      return "Welcome";
    }

    protected override void CloseDocument()
    {
      // Throws if the constructor was given a null view model.
      this.MainViewModel.Workspace.RemoveDocumentReference(this);
    }

    #endregion

    #endregion
  }
}
