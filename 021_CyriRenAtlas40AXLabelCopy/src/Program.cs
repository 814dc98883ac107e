/*
 * Copies AX label files (.ald) from a source directory to a target directory, then may write
 * built-in default label files. Main reads its arguments by position: the source directory, the
 * target directory, language entries, and a final argument that is only checked for "AX4".
 * LabelCopy copies the files that match one language and sets the shared _labelsCopied flag when
 * it copies any. That flag and the AX4 check decide whether LabelDefaults writes the embedded
 * resources. Any exception ends the run with its message printed to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas40.AXLabelCopy.Properties;

namespace CyriRen.Atlas40.AXLabelCopy
{
    class Program
    {
        /// <summary>
        /// Set by LabelCopy as soon as any file is copied; it stays false when no language matched
        /// a file, and Main then falls back to the defaults.
        /// </summary>
        private static bool _labelsCopied;

        static void Main(string[] args)
        {
            try
            {
                //Copy labels from AOS to development environment
                int aosCount;
                // The loop stops before the last argument, which is kept for the AX4 check, so
                // with four arguments only args[2] is treated as a language.
                if (args.Length > 2)
                {
                    for (aosCount = 2; aosCount < (args.Length - 1); aosCount++)
                    {
                        if (!(args[aosCount].Length.Equals(0)))
                        {
                            LabelCopy(args[0], args[1], args[aosCount]);
                        }
                    }
                }

                //Label defaults
                //   * Not all labels are delivered on each Aos, included all manually
                //   * Ensures all labels exist, even if copied to VM
                bool ax4 = !(args[args.Length - 1].IndexOf("AX4").Equals(-1));
                
                // Defaults are written when nothing was copied, and also whenever the last
                // argument contains "AX4" (case-sensitive).
                if (!_labelsCopied || ax4)
                {
                    LabelDefaults(args[1], ax4);
                }

             }
            catch (Exception ex)
            {
                // Only the message is printed, and Main still returns normally.
                Console.WriteLine(ex.Message);
            }

         }

        /// <summary>
        /// The common defaults are written first, then the AX4 set when it is requested.
        /// </summary>
        private static void LabelDefaults(string targetPath, bool ax4)
        {
            LabelDefaultsCopy(targetPath, LabelsCommon());

            if (ax4)
            {
                LabelDefaultsCopy(targetPath, LabelsAX4());
            }
        }

        /// <summary>
        /// FileMode.Create replaces an existing file of the same name, and the first write that
        /// fails throws and skips the remaining labels.
        /// </summary>
        internal static void LabelDefaultsCopy(string targetPath, List<Label> labels)
        {
            foreach (var l in labels)
            {
                using (var binaryWriter = new BinaryWriter(File.Open(Path.Combine(targetPath, l.FileName), FileMode.Create)))
                {
                    binaryWriter.Write(l.Content);
                }
            }
        }

        private static List<Label> LabelsCommon()
        {
            var labels = new List<Label>();
            labels.Add(new Label("axsypen-us.ald", Resources.axsypen_us));
            labels.Add(new Label("AxSYSen-us.ald", Resources.AxSYSen_us));

            return labels;
        }

        /// <summary>
        /// One embedded resource for each file name; these are written only when the last argument
        /// contains AX4.
        /// </summary>
        private static List<Label> LabelsAX4()
        {
            var labels = new List<Label>();
            labels.Add(new Label("axAT4ar.ald", Resources.axAT4ar));
            labels.Add(new Label("axAT4cs.ald", Resources.axAT4cs));
            labels.Add(new Label("axAT4da.ald", Resources.axAT4da));
            labels.Add(new Label("axAT4de-at.ald", Resources.axAT4de_at));
            labels.Add(new Label("axAT4de-ch.ald", Resources.axAT4de_ch));
            labels.Add(new Label("axAT4de.ald", Resources.axAT4de));
            labels.Add(new Label("axAT4en-au.ald", Resources.axAT4en_au));
            labels.Add(new Label("axAT4en-ca.ald", Resources.axAT4en_ca));
            labels.Add(new Label("axAT4en-gb.ald", Resources.axAT4en_gb));
            labels.Add(new Label("axAT4en-ie.ald", Resources.axAT4en_ie));
            labels.Add(new Label("axAT4en-in.ald", Resources.axAT4en_in));
            labels.Add(new Label("axAT4en-my.ald", Resources.axAT4en_my));
            labels.Add(new Label("axAT4en-nz.ald", Resources.axAT4en_nz));
            labels.Add(new Label("axAT4en-sg.ald", Resources.axAT4en_sg));
            labels.Add(new Label("axAT4en-us.ald", Resources.axAT4en_us));
            labels.Add(new Label("axAT4en-za.ald", Resources.axAT4en_za));
            labels.Add(new Label("axAT4es-mx.ald", Resources.axAT4es_mx));
            labels.Add(new Label("axAT4es.ald", Resources.axAT4es));
            labels.Add(new Label("axAT4et.ald", Resources.axAT4et));
            labels.Add(new Label("axAT4fi.ald", Resources.axAT4fi));
            labels.Add(new Label("axAT4fr-be.ald", Resources.axAT4fr_be));
            labels.Add(new Label("axAT4fr-ca.ald", Resources.axAT4fr_ca));
            labels.Add(new Label("axAT4fr-ch.ald", Resources.axAT4fr_ch));
            labels.Add(new Label("axAT4fr.ald", Resources.axAT4fr));
            labels.Add(new Label("axAT4hu.ald", Resources.axAT4hu));
            labels.Add(new Label("axAT4is.ald", Resources.axAT4is));
            labels.Add(new Label("axAT4it-ch.ald", Resources.axAT4it_ch));
            labels.Add(new Label("axAT4it.ald", Resources.axAT4it));
            labels.Add(new Label("axAT4ja.ald", Resources.axAT4ja));
            labels.Add(new Label("axAT4lt.ald", Resources.axAT4lt));
            labels.Add(new Label("axAT4lv.ald", Resources.axAT4lv));
            labels.Add(new Label("axAT4nb-no.ald", Resources.axAT4nb_no));
            labels.Add(new Label("axAT4nl-be.ald", Resources.axAT4nl_be));
            labels.Add(new Label("axAT4nl.ald", Resources.axAT4nl));
            labels.Add(new Label("axAT4p.ald", Resources.axAT4p));
            labels.Add(new Label("axAT4pt-br.ald", Resources.axAT4pt_br));
            labels.Add(new Label("axAT4ru.ald", Resources.axAT4ru));
            labels.Add(new Label("axAT4sv.ald", Resources.axAT4sv));
            labels.Add(new Label("axAT4th.ald", Resources.axAT4th));
            labels.Add(new Label("axAT4tr.ald", Resources.axAT4tr));
            labels.Add(new Label("axAT4zh-hans.ald", Resources.axAT4zh_hans));


            return labels;
        }

        /// <summary>
        /// A blank or missing source directory copies nothing and leaves _labelsCopied unchanged.
        /// </summary>
        private static void LabelCopy(string sourcePath, string targetPath, string language)
        {
            string source = sourcePath.Trim();
            if (!source.Length.Equals(0))
            {
                if (Directory.Exists(source))
                {
                    //arguments[2] = Language

                    string localLanguage = language.Substring(language.LastIndexOf('(') + 1);
                    // With the Substring before it, this keeps the text inside the last
                    // parentheses: for "English (United States) (en-us)", the text after the last
                    // '(' is "en-us)", and dropping the final character gives "en-us".
                    localLanguage = localLanguage.Substring(0, localLanguage.Length - 1);

                    // For "en-us" this gives "AX*en-us.ald", where * stands for any run of
                    // characters.
                    string searchCriteria = string.Format("AX*{0}.ald", localLanguage);

                    DirectoryInfo d = new DirectoryInfo(source);


                    // Matched without regard to case, as on Windows, so AX's "axSYSen-us.ald" is
                    // found on case-sensitive file systems too.
                    foreach (var file in d.GetFiles("*.ald").Where(f => MatchesIgnoreCase(f.Name, searchCriteria)))
                    {
                        // A target file with the same name is overwritten.
                        file.CopyTo(Path.Combine(targetPath.Trim(), file.Name), true);

                        _labelsCopied = true;
                    }


                }
            }
        }

        /// <summary>
        /// Turns a pattern with * wildcards into an anchored regex: "AX*en-us.ald" escapes to
        /// "AX\*en-us\.ald", and replacing "\*" with ".*" gives "^AX.*en-us\.ald$", so
        /// "axSYSen-us.ald" matches but "axSYSen-us.ald.bak" does not.
        /// </summary>
        private static bool MatchesIgnoreCase(string fileName, string pattern)
        {
            return Regex.IsMatch(fileName, "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
        }
    }
}
