/*
 * Base of item requirement trees; an int converts implicitly to a single Item.
 */
namespace Timber_and_Stone.Utility {
    public abstract class AItemList {
        public static implicit operator AItemList(int item) {
            return new Item(item);
        }
    }
}
