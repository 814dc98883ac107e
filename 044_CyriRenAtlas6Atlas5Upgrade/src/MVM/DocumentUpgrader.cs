/*
 * Upgrades one Atlas file through a 5.0 stage and a 6.0 stage that share one UpgradedFileLog. A
 * workbook goes through both stages on the same workbook part and is then saved, while a Word
 * document goes only through the 5.0 stage. Failures while opening or upgrading either kind are
 * recorded in the log instead of thrown; the snippet and presentation calls pass straight to one
 * stage and add no handling here.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures;
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Upgrader;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CacheManager;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
	public class DocumentUpgrader
	{
		public DocumentUpgrader(IAtlasUpgrader file, FileInfo sourceFile, UpgradedFileLog log)
		{
			this.SourceFile = sourceFile;
			this.UpgradedFileLog = log;
			// Only the 5.0 stage receives the connection override taken from the upgrader
			// settings.
			this.Document50Upgrader = new Document50Upgrader(SourceFile, this.UpgradedFileLog)
			{
				IsOverrideConnection = file.IsOverrideConnection,
				OverrideConnectionName = file.ConnectionName
			};

			this.Document60Upgrader = new Document60Upgrader(SourceFile, this.UpgradedFileLog);
		}

		private FileInfo SourceFile { get; set; }

		private UpgradedFileLog UpgradedFileLog { get; set; }

		private Document50Upgrader Document50Upgrader { get; set; }

		private Document60Upgrader Document60Upgrader { get; set; }

		public void UpgradeWorkbook()
		{
			try
			{
				using (SpreadsheetDocument doc = SpreadsheetDocument.Open(this.SourceFile.FullName, true))
				{
					WorkbookPart workbookPart = doc.WorkbookPart;
					// The 6.0 stage runs second, so it reads the custom XML parts as the 5.0 stage
					// left them.
					this.Document50Upgrader.UpgradeWorkbook(workbookPart);
					this.Document60Upgrader.UpgradeWorkbook(workbookPart);

					workbookPart.Workbook.Save();
				}
			}
			catch (Exception e)
			{
				UpgradedFileLog.AddException(e);
			}
		}

		public void UpgradeWord()
		{
			try
			{
				using (WordprocessingDocument doc = WordprocessingDocument.Open(this.SourceFile.FullName, true))
				{
					MainDocumentPart mainDocumentPart = doc.MainDocumentPart;
					this.Document50Upgrader.UpgradeWord(mainDocumentPart);
					mainDocumentPart.Document.Save();
				}
			}
			catch (Exception e)
			{
				UpgradedFileLog.AddException(e);
			}
		}

		public void Upgrade50Snippet(string targetFile)
		{
			this.Document50Upgrader.UpgradeSnippet(targetFile);
		}

		public void Upgrade60Snippet(string targetFile)
		{
			this.Document60Upgrader.UpgradeSnippet(targetFile);
		}

		public void Upgrade60Presentation(string targetFile)
		{
			this.Document60Upgrader.UpgradePresentation(targetFile);
		}
	}
}
