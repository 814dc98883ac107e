/*
 * Maps view model types to the view types that declare them through ViewModelDataTypeAttribute,
 * and gives WPF a template that builds the matching view. The list of scanned assemblies and the
 * view model to view lookup are static, so every selector instance shares them. The static
 * constructor scans the assembly that holds this selector. RegisterAssembly scans any other
 * assembly once and adds its mappings. SelectTemplate matches the item's exact runtime type, so a
 * subclass of a registered view model does not find its base type's view and falls back to the
 * base selector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls {
    public class ViewModelDataTemplateSelector : DataTemplateSelector {
        static ViewModelDataTemplateSelector() {
            LoadedAssemblies = new List<Assembly>();
            DataTemplateLookup = new Dictionary<Type, Type>();
            // The static constructor registers this controls assembly. Other assemblies must
            // call RegisterAssembly before their view models are shown.
            RegisterAssembly(Assembly.GetExecutingAssembly());
        }

        private static Dictionary<Type, Type> DataTemplateLookup { get; set; }
        private static List<Assembly> LoadedAssemblies { get; set; }

        /// <summary>
        /// A null assembly or one already in LoadedAssemblies is ignored, so no assembly is scanned
        /// twice.
        /// </summary>
        public static void RegisterAssembly(Assembly assembly) {
            if ((assembly != null) && !LoadedAssemblies.Contains(assembly)) {
                // The assembly is recorded before scanning, so if the scan throws on a duplicate
                // it stays recorded, mappings added before the throw remain, and calling
                // RegisterAssembly again does not rescan it.
                LoadedAssemblies.Add(assembly);
                LoadAssemblyViewModelViewTypes(assembly);
            }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            if (item != null && DataTemplateLookup.TryGetValue(item.GetType(), out Type viewServiceType)) {
                // A new template is built on every call; its visual tree creates an instance of
                // the view type for the item.
                var factory = new FrameworkElementFactory(viewServiceType);
                return new DataTemplate {VisualTree = factory};
            }

            return base.SelectTemplate(item, container);
        }

        private static void LoadAssemblyViewModelViewTypes(Assembly assembly) {
            foreach (var assemblyViewType in assembly.GetTypes()) {
                // Generic types are skipped even if they carry the attribute. A class may carry
                // several attributes and maps to each listed view model.
                if (!assemblyViewType.IsGenericType && Attribute.IsDefined(assemblyViewType, typeof(ViewModelDataTypeAttribute))) {
                    var viewModelAttributes = Attribute.GetCustomAttributes(assemblyViewType, typeof(ViewModelDataTypeAttribute))
                        .OfType<ViewModelDataTypeAttribute>()
                        .Select(attr => attr.ViewModelType)
                        .Select(viewModelType => new {ViewModelType = viewModelType, ViewType = assemblyViewType});

                    foreach (var viewModelAttribute in viewModelAttributes) {
                        var viewModelType = viewModelAttribute.ViewModelType;
                        var viewType = viewModelAttribute.ViewType;
                        // A view model may have only one view across all registered assemblies; a
                        // second mapping throws and stops the scan.
                        if (!DataTemplateLookup.ContainsKey(viewModelType))
                            DataTemplateLookup[viewModelType] = viewType;
                        else
                            throw new Exception(string.Format("View Model ({0}) already has a registered ViewService ({1})", viewModelType.FullName, viewType.FullName));
                    }
                }
            }
        }
    }
}
