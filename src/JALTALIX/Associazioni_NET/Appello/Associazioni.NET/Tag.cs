// A number kept as a layout's BindingContext to find which block or association it shows.
namespace Associazioni
{
    public class Tag
    {
        public int tag { get; set; }
    }
}
