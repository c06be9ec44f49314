/*
 * Picks the editor view for a feature by building a DataTemplate from XAML text at run time. The
 * three built-in features Auth, FeatureSummary and Traceability map to fixed views in the NSDevice
 * namespaces. Any other feature class name is put into a naming pattern that expects a View
 * sub-namespace and an Editor control named after the class. The XAML is parsed on every call, so
 * each call returns a new template, and items that are not features get null.
 */
namespace mset.NSFeatures
{
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    class FeatureEditorTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dataTemplate = null;
            if (item is FeatureBase)
            {
                string templateXaml = "";
                // Matches on the exact runtime type name, with the version suffix included.
                switch (((FeatureBase)item).ClassName)
                {
                    case "Auth":
                        templateXaml = "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                                                    "xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"\n" +
                                                    "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
                                                    "xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\n" +
                                                    "xmlns:view=\"clr-namespace:mset.NSDevice.NSAuth;assembly=mset\">\n" +
                                                    "<view:AuthView></view:AuthView>\n" +
                                                    "</DataTemplate>";
                        // XamlReader reads the template from a UTF-8 byte stream; the view type
                        // must exist in the mset assembly, or loading fails.
                        var stream = new MemoryStream(Encoding.UTF8.GetBytes(templateXaml.ToCharArray()));
                        dataTemplate = (DataTemplate)XamlReader.Load(stream);
                        return dataTemplate;
                    case "FeatureSummary":
                        templateXaml = "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                                                    "xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"\n" +
                                                    "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
                                                    "xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\n" +
                                                    "xmlns:view=\"clr-namespace:mset.NSDevice.NSFeatureSummary;assembly=mset\">\n" +
                                                    "<view:FeatureSummaryView></view:FeatureSummaryView>\n" +
                                                    "</DataTemplate>";
                        stream = new MemoryStream(Encoding.UTF8.GetBytes(templateXaml.ToCharArray()));
                        dataTemplate = (DataTemplate)XamlReader.Load(stream);
                        return dataTemplate;
                    case "Traceability" :
                        templateXaml = "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                                                    "xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"\n" +
                                                    "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
                                                    "xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\n" +
                                                    "xmlns:view=\"clr-namespace:mset.NSDevice.NSTraceability;assembly=mset\">\n" +
                                                    "<view:TraceabilityView></view:TraceabilityView>\n" +
                                                    "</DataTemplate>";
                        stream = new MemoryStream(Encoding.UTF8.GetBytes(templateXaml.ToCharArray()));
                        dataTemplate = (DataTemplate)XamlReader.Load(stream);
                        return dataTemplate;
                    default:
                        FrameworkElement element = container as FrameworkElement;
                        // This pattern relies on the convention that a feature class X has a
                        // namespace mset.NSFeatures.NSX.View containing an XEditor control.
                        templateXaml = "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                                                   "xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"\n" +
                                                   "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
                                                   "xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\n" +
                                                   "xmlns:view=\"clr-namespace:mset.NSFeatures.NS[CLASS_NAME].View;assembly=mset\">\n" +
                                                   "<view:[CLASS_NAME]Editor></view:[CLASS_NAME]Editor>\n" +
                                                   "</DataTemplate>";
                        // Every placeholder is replaced. For example, "TimeOperationV1" gives the
                        // namespace mset.NSFeatures.NSTimeOperationV1.View and the element
                        // TimeOperationV1Editor.
                        templateXaml = templateXaml.Replace("[CLASS_NAME]", ((FeatureBase)item).ClassName);
                        var editorStream = new MemoryStream(Encoding.UTF8.GetBytes(templateXaml.ToCharArray()));
                        dataTemplate = (DataTemplate)XamlReader.Load(editorStream);
                        break;
                }
            }
            // Null here means the item was not a FeatureBase.
            return dataTemplate;
        }
    }
}
