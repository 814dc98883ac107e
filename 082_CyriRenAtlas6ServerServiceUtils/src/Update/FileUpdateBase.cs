/*
 * Applies plain find-and-replace updates to a file when any of the old strings occurs in it,
 * keeping the previous file as a backup. Subclasses fill Updates and Filename in their
 * constructors before Process is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ServerServiceUtils.Update
{
    public class FileUpdateBase
    {
        protected class Update
        {
            public String OldValue { get; set; }
            public String NewValue { get; set; }
        }


        protected List<Update> Updates { get; set; }
        protected String Filename { get; set; }

        public void Process(Boolean backupAlreadyDone = false)
        {
            if (File.Exists(Filename))
            {
                var content = File.ReadAllText(Filename);
                if (UpdateRequired(content))
                {
                    AtlasEventLog.Write(String.Format("FileUpdate '{0}'.", Filename), System.Diagnostics.EventLogEntryType.Information);
                    // Each update replaces every occurrence and works on the output of the
                    // previous one, so list order matters when a new value contains a later old
                    // value.
                    content = Updates.Aggregate(content, (current, updateKey) => current.Replace(updateKey.OldValue, updateKey.NewValue));
                    // The backup moves the original file away, so Filename does not exist between
                    // the move and the write below.
                    if (!backupAlreadyDone)
                    {
                        BackupFile();
                    }
                    File.WriteAllText(Filename, content);
                }
            }
        }
        protected void BackupFile()
        {
            // The backup name is the filename followed by the version, a new GUID and .bak; the
            // GUID keeps repeated backups of the same version from colliding.
            File.Move(Filename, String.Format("{0}.{1}.{2}.bak", Filename, AtlasVersion.VersionNumber(),Guid.NewGuid()));
        }
        private Boolean UpdateRequired(String content)
        {
            // True when at least one OldValue occurs anywhere in the content.
            return !Updates.Count((updateKey) => !content.IndexOf(updateKey.OldValue).Equals(-1)).Equals(0);
        }
    }
}
