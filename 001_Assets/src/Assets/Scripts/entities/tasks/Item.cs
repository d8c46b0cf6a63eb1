/*
 * Leaf of an item list holding one resource ID, which is resolved to a Resource on every read.
 */
namespace Timber_and_Stone.Utility {
    public class Item : AItemList {
        public int item;

        public Item(int item) {
            this.item = item;
        }

        public Resource resource {
            get { return Resource.FromID(item); }
        }
    }
}
