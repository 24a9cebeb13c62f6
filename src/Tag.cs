/*
 * Holds one integer tag value, with no behaviour of its own.
 */
namespace Associazioni
{
    public class Tag
    {
        public int tag { get; set; }
    }
}
