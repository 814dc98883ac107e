/*
 * Holds the add-in's process-wide objects in static fields. The add-in instance and the
 * application factory can each be assigned only once. The ribbon collection is built lazily from
 * the factory the first time it is read.
 */
namespace CyriRen.Atlas6.AddIn.Word {
    using System;
    
    
    /// <summary>
    /// Provides access to the global objects for this add-in, and hosts the 
    /// initialization code for the add-in. The __Initialize method is not intended
    /// to be called by user code.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    internal sealed class Globals {
        
        private Globals() {
        }
        
        private static global::CyriRen.Atlas6.AddIn.Word.ThisAddIn _ThisAddIn;
        
        private static global::Microsoft.Office.Tools.Word.ApplicationFactory _factory;
        
        private static ThisRibbonCollection _ThisRibbonCollection;
        
        internal static global::CyriRen.Atlas6.AddIn.Word.ThisAddIn ThisAddIn {
            get {
                return _ThisAddIn;
            }
            set {
                // A second assignment of a non-null value throws NotSupportedException. Assigning
                // null leaves the field empty, so a later assignment is still accepted.
                if ((_ThisAddIn == null)) {
                    _ThisAddIn = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static global::Microsoft.Office.Tools.Word.ApplicationFactory Factory {
            get {
                return _factory;
            }
            set {
                if ((_factory == null)) {
                    _factory = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static ThisRibbonCollection Ribbons {
            get {
                // Built from the factory's ribbon factory on first read, so Factory must be set
                // before Ribbons is read; otherwise _factory is null and this line throws.
                if ((_ThisRibbonCollection == null)) {
                    _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
    }
}
