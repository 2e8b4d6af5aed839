// Stand-in for UnionAssets.FLE: the event object a plugin hands to its listeners, with the data it carries.
namespace UnionAssets.FLE
{
    public class CEvent
    {
        /// <summary>What the event carries, for example a GooglePlayResult.</summary>
        public object data;

        public CEvent(object data)
        {
            this.data = data;
        }
    }
}
