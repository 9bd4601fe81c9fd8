/*
 * Pairs a string f with a payload object of any type.
 */
namespace DorsaRen
{
    public class CompositeOut
    {
        public string f { get; set; }
        public object payload { get; set; }

    }
}
