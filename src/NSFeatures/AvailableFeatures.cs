/*
 * Keeps one shared list of feature prototypes. The list is built once by scanning the assembly
 * that defines FeatureBase for concrete subclasses and creating one instance of each. Types whose
 * full name contains NSTraceability, NSAuth or NSFeatureSummary are left out.
 */
namespace mset.NSFeatures
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public class AvailableFeatures
    {
        private static readonly AvailableFeatures instance = new AvailableFeatures();
        public List<FeatureBase> Features;

        private AvailableFeatures()
        {
            // The cast holds because GetEnumerableOfType builds and returns a List<T>.
            Features = (List<FeatureBase>)GetEnumerableOfType<FeatureBase>();
        }

        #region Public properties

        public static AvailableFeatures Instance
        {
            get { return instance; }
        }

        #endregion Public properties

        public static IEnumerable<T> GetEnumerableOfType<T>(params object[] constructorArgs) where T : class
        {
            List<T> objects = new List<T>();
            foreach (Type type in
                Assembly.GetAssembly(typeof(T)).GetTypes()
                .Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(typeof(T))))
            {
                Console.WriteLine("Type: " + type.FullName);
                if (!type.FullName.Contains("NSTraceability") &&
                    !type.FullName.Contains("NSAuth") &&
                    !type.FullName.Contains("NSFeatureSummary"))
                {
                    // constructorArgs is passed through unchanged; when none are given, each type
                    // needs a public parameterless constructor.
                    objects.Add((T)Activator.CreateInstance(type, constructorArgs));
                }
            }

            foreach(T t in objects)
            {
                Console.WriteLine("Type: " + t.GetType() + ", to string: " + t.ToString());
            }

            return objects;
        }

        public static string GetVersion(string className)
        {
            // Takes the text after the last capital V, so "OnOffCountV1" gives "1"; with no V,
            // LastIndexOf returns -1 and the whole name comes back.
            return className.Substring(className.LastIndexOf('V') + 1);
        }
    }
}
