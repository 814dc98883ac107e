/*
 * Builds a deployment folder by clearing a relative Deploy directory and copying a fixed list of
 * the executable, its config and library files into it, then shows a completion message.
 */
using System;
using System.Windows;

namespace CyriRen.Atlas6.DocumentationBuilder.ViewModels
{
    public class Package
    {
        public void Deploy()
        {
            String executePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            //删除历史文件
            var currentPath = @"Deploy";
            // Deploy resolves against the process working directory, not executePath, so the
            // output lands wherever the program was started from.
            if (System.IO.Directory.Exists(currentPath))
            {
                // Recursive delete clears leftovers so the non-overwriting File.Copy below does
                // not throw on existing targets.
                System.IO.Directory.Delete(currentPath, true);
            }

            String[] files = new String[]{
                    "CyriRen.Atlas6.DocumentationBuilder.exe",
                    "CyriRen.Atlas6.DocumentationBuilder.exe.config",
                    "libs/Aspose.Cells.dll",
                    "libs/GalaSoft.MvvmLight.Extras.WPF45.dll",
                    "libs/GalaSoft.MvvmLight.WPF45.dll",
                    "libs/CyriRen.Atlas6.Common.dll",
                    "libs/CyriRen.Atlas6.Common.PCL.dll",
                    "libs/CyriRen.Atlas6.CommonClient.dll",
                    "libs/CyriRen.Atlas6.Contracts.dll",
                    "libs/CyriRen.Atlas6.Controls.MVM.dll",
                    "libs/CyriRen.Atlas6.Scheduler.MVM.dll"
                };

            foreach (var file in files)
            {
                String fileName = System.IO.Path.GetFileName(file);

                // Only the file name is kept, so "libs/Aspose.Cells.dll" is read from the
                // executable's own folder, not a libs subfolder.
                var sourceFile = System.IO.Path.Combine(executePath, fileName);//源文件


                // The target keeps the relative path, e.g. Deploy/libs/Aspose.Cells.dll.
                var targetFile = new System.IO.FileInfo(System.IO.Path.Combine(currentPath, file));//目标文件
                if (!targetFile.Directory.Exists)
                {
                    targetFile.Directory.Create();
                }

                // A missing source file throws here, ending the loop before the message appears.
                System.IO.File.Copy(sourceFile, targetFile.FullName);
            }

            MessageBox.Show("Completed");
        }
    }
}
