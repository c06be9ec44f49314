/*
 * Chooses the display template for a feature by building a DataTemplate from XAML text on each
 * call. A feature gets its Editor control only when both IsEditor and IsEditable are true, and its
 * Viewer control otherwise. This rule applies to Auth and to every feature handled by the naming
 * pattern. FeatureSummary and Traceability always get their single fixed view. Class names go into
 * the pattern unchanged, with the version suffix included, and items that are not features get
 * null.
 */
namespace mset.NSFeatures
{
    using mset.NSFeatures.NSOnOffCountV1.View;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    class FeatureTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dataTemplate = null;
            if (item is FeatureBase)
            {
                string templateXaml = "";
                switch(((FeatureBase)item).ClassName)
                {
                    case "Auth":
                        // Auth switches between AuthView and AuthViewer; both live in
                        // mset.NSDevice.NSAuth.
                        templateXaml = ((FeatureBase)item).IsEditor && ((FeatureBase)item).IsEditable ?
                                                "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                                                    "xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"\n" +
                                                    "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
                                                    "xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\n" +
                                                    "xmlns:view=\"clr-namespace:mset.NSDevice.NSAuth;assembly=mset\">\n" +
                                                    "<view:AuthView></view:AuthView>\n" +
                                                    "</DataTemplate>"
                                            : "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                                                                            "xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"\n" +
                                                                            "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
                                                                            "xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\n" +
                                                                            "xmlns:view=\"clr-namespace:mset.NSDevice.NSAuth;assembly=mset\">\n" +
                                                                            "<view:AuthViewer></view:AuthViewer>\n" +
                                                                            "</DataTemplate>";
                        // Parsed fresh each time, so two calls never share a template instance.
                        var stream = new MemoryStream(Encoding.UTF8.GetBytes(templateXaml.ToCharArray()));
                        dataTemplate = (DataTemplate)XamlReader.Load(stream);
                        return dataTemplate;
                    // There is no editor/viewer split here: the same view is returned whatever
                    // IsEditor or IsEditable hold.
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
                    case "Traceability":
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
                        // Features built by FeatureViewModelManager have IsEditor set to false, so
                        // they take the Viewer branch. OnOffCountV1 and TimeOperationV1 also set
                        // IsEditable to false, so they get a Viewer even when IsEditor is true.
                        templateXaml = ((FeatureBase)item).IsEditor && ((FeatureBase)item).IsEditable ?
                                                "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                                                    "xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"\n" +
                                                    "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
                                                    "xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\n" +
                                                    "xmlns:view=\"clr-namespace:mset.NSFeatures.NS[CLASS_NAME].View;assembly=mset\">\n" +
                                                    "<view:[CLASS_NAME]Editor></view:[CLASS_NAME]Editor>\n" +
                                                    "</DataTemplate>"
                                            : "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                                                                            "xmlns:d =\"http://schemas.microsoft.com/expression/blend/2008\"\n" +
                                                                            "xmlns:x =\"http://schemas.microsoft.com/winfx/2006/xaml\"\n" +
                                                                            "xmlns:mc =\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\n" +
                                                                            "xmlns:view=\"clr-namespace:mset.NSFeatures.NS[CLASS_NAME].View;assembly=mset\">\n" +
                                                                            "<view:[CLASS_NAME]Viewer></view:[CLASS_NAME]Viewer>\n" +
                                                                            "</DataTemplate>";
                        // For "OnOffCountV1" in view mode, the result references
                        // mset.NSFeatures.NSOnOffCountV1.View and the element OnOffCountV1Viewer;
                        // loading fails if that control does not exist.
                        templateXaml = templateXaml.Replace("[CLASS_NAME]", ((FeatureBase)item).ClassName);
                        var editorStream = new MemoryStream(Encoding.UTF8.GetBytes(templateXaml.ToCharArray()));
                        dataTemplate = (DataTemplate)XamlReader.Load(editorStream);
                        break;
                }
            }
            // Null only when the item is not a FeatureBase, because every case of the switch
            // assigns or returns a template.
            return dataTemplate;
        }
    }
}
