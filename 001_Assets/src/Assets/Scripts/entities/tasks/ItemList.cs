/*
 * Node of an item requirement tree: a mode plus child lists, each either another ItemList or an
 * Item made from an int by the implicit conversion. The static factories build one level, with All
 * nesting lists while Any, Optional and Fill wrap resource IDs.
 */
using System;
using System.Collections.Generic;

namespace Timber_and_Stone.Utility {
    public class ItemList : AItemList {
        public enum Mode { All, Choose, Optional, Fill }

        public Mode mode;
        public List<AItemList> choices;

        public ItemList(Mode mode, params AItemList[] choices) {
            this.mode = mode;
            this.choices = new List<AItemList>(choices);
        }

        public int Count {
            get { return choices.Count; }
        }

        public void Add(AItemList list) {
            choices.Add(list);
        }
        /// <summary>
        /// Each int becomes an Item through AItemList's implicit conversion.
        /// </summary>
        public void Add(params int[] items) {
            foreach (int item in items)
                choices.Add(item);
        }

        public static ItemList All(params AItemList[] lists) {
            return new ItemList(Mode.All, lists);
        }
        /// <summary>
        /// Any builds a list in Mode.Choose.
        /// </summary>
        public static ItemList Any(params int[] items) {
            return new ItemList(Mode.Choose, Array.ConvertAll(items, i => (AItemList)i));
        }
        /// <summary>
        /// Takes each resource's index and reuses the int overload.
        /// </summary>
        public static ItemList Any(params Resource[] items) {
            return Any(Array.ConvertAll(items, r => r.index));
        }
        public static ItemList Optional(params int[] items) {
            return new ItemList(Mode.Optional, Array.ConvertAll(items, i => (AItemList)i));
        }
        public static ItemList Fill(params int[] items) {
            return new ItemList(Mode.Fill, Array.ConvertAll(items, i => (AItemList)i));
        }
    }
}
