using System.Collections.Generic;
using DALSAFEN.Logic.TenSolution.TenProject;

namespace DALSAFEN.Windows.NewProject
{
    //============================================================================================
    // Object to hold one project type descriptions
    public class TenProjectDescription
    {
        // The type of project
        public TenProjectType ProjectType { get; private set; }

        // The name
        public string Name { get; private set; }

        // The description of the project
        public string Description { get; private set; }

        // Allowed extension for a project file
        public string AllowedExtension { get; private set; }

        // Which of VirtuousTen panes are visible
        public List<string> VisiblePanes { get; private set; }

        // Constructing the project description object
        public TenProjectDescription(TenProjectType projectType, string name, string description, string allowedExtension,
            List<string> visiblePanes)
        {
            ProjectType = projectType;
            Name = name;
            Description = description;
            AllowedExtension = allowedExtension;
            // The list is stored by reference, so later changes to the caller's list show up here;
            // a null list is accepted as is.
            VisiblePanes = visiblePanes;
        }

        // Textual presenter of project description
        public override string ToString()
        {
            // The name is what a list or combo box shows when it binds to this object without a
            // display template.
            return Name;
        }
    }
}
