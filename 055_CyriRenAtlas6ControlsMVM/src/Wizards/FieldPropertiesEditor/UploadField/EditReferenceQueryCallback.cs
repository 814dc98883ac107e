/*
 * Both members hand their results back through Action callbacks: one picks an AtlasSnippet for a
 * reference field, and the delegate picks a string under a title.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField
{
    public interface IEditReferenceQueryCallback
    {
        void PickReferenceFieldSnippet(Action<AtlasSnippet> snippetSelected);
    }

    public delegate void PickValueDelegate(string title, Action<string> pickCallback);
}
