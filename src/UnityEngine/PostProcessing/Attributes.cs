/*
 * Declares four sealed attributes, derived from Unity's PropertyAttribute, that tag a field with a
 * stored name, a float minimum, a method name, or nothing.
 */
namespace UnityEngine.PostProcessing
{
    public sealed class GetSetAttribute : PropertyAttribute
    {
        public readonly string name;
        /// <summary>
        /// Unlike the readonly fields, this flag is writable and starts false; nothing here sets
        /// it.
        /// </summary>
        public bool dirty;

        public GetSetAttribute(string name)
        {
            this.name = name;
        }
    }

    public sealed class MinAttribute : PropertyAttribute
    {
        public readonly float min;
        public MinAttribute(float min) { this.min = min; }
    }

    public sealed class TrackballAttribute : PropertyAttribute
    {
        public readonly string method;
        public TrackballAttribute(string method) { this.method = method; }
    }

    public sealed class TrackballGroupAttribute : PropertyAttribute { }
}
