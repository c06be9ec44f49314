/*
 * A summary feature that pulls the model's other initialized features into its own Features
 * collection for display. Each pulled feature is switched out of editor mode. The summary has no
 * data of its own: Copy and ImportFromXml do nothing, and its export is an empty element.
 * UpdateFromModel must be called to fill the list, and each call recomputes LockedVisibility from
 * every listed feature.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Linq;
using mset.Properties;
namespace mset.NSDevice.NSFeatureSummary
{
    public class FeatureSummary : NSFeatures.FeatureBase
    {
        public ObservableCollection<NSFeatures.FeatureBase> Features { get; set; } = new ObservableCollection<NSFeatures.FeatureBase>();
        public Visibility LockedVisibility { get; set; } = Visibility.Hidden;
        public FeatureSummary(NSDevice.DeviceFeatures model)
        {
            Model = model;
            Name = Resources.Summary;
        }

        /// <summary>
        /// Does nothing, since the summary keeps no settings to copy.
        /// </summary>
        public override void Copy(NSDevice.DeviceFeatures source)
        {
        }

        /// <summary>
        /// Nothing is read; the export is an empty element.
        /// </summary>
        public override void ImportFromXml(XElement xml)
        {
        }

        /// <summary>
        /// Features are only ever added. Ones already listed by class name are skipped, so repeated
        /// calls do not duplicate them. Any listed feature that is locked sets LockedVisibility to
        /// Visible.
        /// </summary>
        public override void UpdateFromModel()
        {
            NSFeatures.FeatureViewModelManager vmManager = Model.Features;
            // Reset first, so the value reflects only the features scanned below.
            LockedVisibility = Visibility.Hidden;
            foreach (NSFeatures.FeatureBase f in vmManager.GetFeatures())
            {
                // Skips the summary itself, so it never lists itself.
                if (f.ClassName.Equals(ClassName)) continue;
                // Features the model has not initialized yet are left out and are retried on the
                // next call.
                if (!FeatureExists(f.ClassName))
                    if(vmManager.Model.IsFeatureInitialize(f))
                    {
                        f.IsEditor = false;
                        Features.Add(f);
                        f.UpdateFromModel();
                    }
            }
            // Checks every listed feature, including ones added on earlier calls.
            foreach (NSFeatures.FeatureBase f in Features)
            {
                if (!f.IsUnlock)
                {
                    LockedVisibility = Visibility.Visible;
                }
            }
            // Signals the Features property itself, in addition to the collection's own add
            // notifications.
            NotifyPropertyChanged("Features");
        }
        /// <summary>
        /// Linear scan matching ClassName with case-sensitive ordinal string Equals.
        /// </summary>
        internal bool FeatureExists(string featureClassName)
        {
            foreach (NSFeatures.FeatureBase f in Features)
                if (f.ClassName.Equals(featureClassName))
                    return true;
            return false;
        }

        public override XElement ExportToXml()
        {
            // The element is named after the class name, so ClassName must be a valid XML name.
            XElement xml = new XElement(ClassName);
            return xml;
        }
    }
}
