using mset.NSFeatures;

namespace mset.NSFeaturesCopier
{
    /// <summary>
    /// Maps a feature onto another version of itself. No two versions of one feature exist yet.
    /// </summary>
    static class FeaturesCopier
    {
        public static void Copy(FeatureBase from, FeatureBase to)
        {
            throw new NoFeatureImplementException("No copy from " + from.ClassName + " version " + from.GetVersion() + " to version " + to.GetVersion());
        }
    }
}
