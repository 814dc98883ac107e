/*
 * Read-only summary of a project for lists: it copies name, type, page count, dates and an
 * optional thumbnail from a Project.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Projects;
using System;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class ProjectFileViewModel
    {
        public string Title { get; set; }

        public ProjectType ProjectType { get; set; }

        public int NumPages { get; set; }

        public Thumbnail Thumbnail { get; set; }

        public string FileName { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateModified { get; set; }

        public ProjectFileViewModel(Project project)
        {
            Load(project);
        }

        public void Load(Project project)
        {
            Title = project.Name;
            ProjectType = project.ProjectType;
            // Project.Pages must be non-null, since Count is read directly.
            NumPages = project.Pages.Count;
            DateModified = project.DateModified;
            DateCreated = project.DateCreated;

            // Thumbnail stays null when the project has none stored.
            if (project.Thumbnail != null)
            {
                Thumbnail = Thumbnail.Load(project.Thumbnail);
            }
        }

        /// <summary>
        /// Design-time helper: only the name is set, and every other field keeps the Project
        /// defaults.
        /// </summary>
        public static ProjectFileViewModel CreateSample(string title)
        {
            return new ProjectFileViewModel(new Project()
            {
                Name = title
            });
        }
    }
}
