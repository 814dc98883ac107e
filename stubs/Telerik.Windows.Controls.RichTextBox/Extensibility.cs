// Stand-in for Telerik UI for WPF rich text editor (Telerik.Windows.Documents.UI and
// .UI.Extensibility): how hyperlinks are followed, and the contract of an application's own
// insert-hyperlink dialog, found by its CustomInsertHyperlink attribute.
using System;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.UI
{
    public enum HyperlinkNavigationMode
    {
        Click,
        CtrlClick
    }
}

namespace Telerik.Windows.Documents.UI.Extensibility
{
    public interface IInsertHyperlinkDialog
    {
        void ShowDialog(string text, HyperlinkInfo currentHyperlinkInfo, IEnumerable<string> bookmarkNames,
            Action<string, HyperlinkInfo> insertHyperlinkCallback, Action cancelCallback, RadRichTextBox owner);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomInsertHyperlinkAttribute : Attribute
    {
    }
}
