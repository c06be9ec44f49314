/*
 * Builds and holds the feature view models for one DeviceFeatures model. Assigning Model rebuilds
 * the list from the shared prototypes in AvailableFeatures. Only features the model reports having
 * are kept, each as a fresh viewer-mode instance bound to the model. The class can be enumerated
 * through its own enumerator, which walks that same list.
 */
namespace mset.NSFeatures
{
    using mset.NSDevice;
    using System.Collections;
    using System.Collections.Generic;

    public class FeatureViewModelManager : IEnumerable
    {
        List<FeatureBase> features = new List<FeatureBase>();

        DeviceFeatures model;
        public DeviceFeatures Model
        {
            get { return model; }
            set
            {
                model = null;
                model = value;
                // Each assignment, even of the same model, discards the old instances and creates
                // new ones; assigning null leaves the list empty.
                UpdateFeatures();
            }
        }

        public List<FeatureBase> GetFeatures()
        {
            // Returns the live list, so callers see it cleared and refilled on the next rebuild.
            return features;
        }

        public void UpdateFeatures()
        {
            FeatureBase item = null;
            features.Clear();

            if (Model != null)
            {
                foreach (FeatureBase feature in AvailableFeatures.Instance.Features)
                {
                    if (Model.HasFeature(feature.ClassName))
                    {
                        // A fresh instance per model keeps the shared prototypes unbound. IsEditor
                        // and MayHavePermissions are set before Model, so they are already in
                        // place when Model triggers the first UpdateFromModel.
                        item = (FeatureBase)System.Activator.CreateInstance(feature.GetType());
                        item.IsEditor = false;
                        item.MayHavePermissions = true;
                        item.Model = model;
                        features.Add(item);
                    }
                }
            }
        }

        internal bool FeatureExists(string featureClassName)
        {
            foreach(FeatureBase feature in features)
            {
                // Exact, case-sensitive match including the version suffix; for example,
                // "OnOffCountV1" does not match "OnOffCountV2".
                if (feature.ClassName.Equals(featureClassName))
                {
                    return true;
                }
            }
            return false;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public FeatureEnum GetEnumerator()
        {
            return new FeatureEnum(features);
        }

        public class FeatureEnum : IEnumerator
        {
            public List<FeatureBase> _features;
            /// <summary>
            /// Starts before the first item, so Current is valid only after MoveNext has returned
            /// true.
            /// </summary>
            int position = -1;

            //Constructor
            public FeatureEnum(List<FeatureBase> list)
            {
                _features = list;
            }

            public bool MoveNext()
            {
                position++;
                return (position < _features.Count);
            }

            public void Reset()
            {
                position = -1;
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public FeatureBase Current
            {
                get
                {
                    try
                    {
                        return _features[position];
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        // Reading Current before MoveNext or past the end surfaces as
                        // InvalidOperationException, as IEnumerator expects.
                        throw new System.InvalidOperationException();
                    }
                }
            }
        }
    }
}
