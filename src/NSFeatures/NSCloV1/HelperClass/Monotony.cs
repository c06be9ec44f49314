namespace mset.NSFeatures.NSCloV1.HelperClass
{
    /// <summary>
    /// Direction of the constant lumen output curve.
    /// </summary>
    public class Monotony
    {
        public enum Type
        {
            Increasing,
            Decreasing
        }
    }
}
