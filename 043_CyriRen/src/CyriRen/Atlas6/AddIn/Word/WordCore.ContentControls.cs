using System.Collections.Generic;
using Microsoft.Office.Interop.Word;

namespace CyriRen.Atlas6.AddIn.Word
{
	public static partial class WordCore
	{
		/// <summary>
		/// The titled content controls of the active document, in document order; none when no
		/// document is open.
		/// </summary>
		public static List<ContentControl> GetContentControlList(Application application)
		{
			var result = new List<ContentControl>();
			var document = GetActiveDocument(application);
			if (document != null)
			{
				GetContentControls(result, document.ContentControls);
			}
			return result;
		}

		/// <summary>The content control the selection is in, or null.</summary>
		public static ContentControl GetSelectedContentControl(Application application)
		{
			return application.Selection == null ? null : application.Selection.ParentContentControl;
		}

		/// <summary>The control at the 1-based position.</summary>
		public static ContentControl GetContentControlByIndex(ContentControls contentControls, int index)
		{
			object item = index;
			return contentControls.Item(ref item);
		}
	}
}
