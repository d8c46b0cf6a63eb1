/*
 * Keeps a sorted collection as a chain of fixed-size array nodes, where Dequeue always returns the
 * smallest item. Inside a node, values are stored in descending order starting at index 0. Each
 * node's first value (its maximum) increases from one node to the next, so the global minimum is
 * the last filled slot of head. Add picks the target node, and InsertIntoNode splits a full node
 * before placing the item. Every node in the chain holds at least one value, because splits leave
 * both halves non-empty and Dequeue unlinks head once it becomes empty.
 */
using System;
using System.Collections.Generic;

namespace Timber_and_Stone.Collections
{
	public class SortedUnrolledLinkedList<T>  {
        public LinkedListNode head;
        private readonly int nodeSize;
        private Comparer<T> comp;

        public SortedUnrolledLinkedList() : this(32) { }

        /// <summary>
        /// Sizes of 7 or less are rejected, which means a split always leaves at least four values
        /// on each side.
        /// </summary>
        public SortedUnrolledLinkedList(int nodeSize) {
            if (nodeSize <= 7) {
                throw new ArgumentException("size must be larger then 7", "nodeSize");
            }
            this.nodeSize = nodeSize;
            comp = Comparer<T>.Default;
        }

        public int Count { get; private set; }

        public void Add(T item) {
            if (head == null) {
                head = new LinkedListNode(nodeSize);
                InsertIntoNode(head, item);
                return;
            }

            var node = head;
            while (true) {
                // Chooses the first node whose maximum is at least the item, or the last node if
                // no node qualifies. Reading values[0] is safe because no linked node is ever
                // empty.
                if (node.next == null || comp.Compare(item, node.values[0]) <= 0) {
                    InsertIntoNode(node, item);
                    break;
                }
                node = node.next;
            }
        }

        private void InsertIntoNode(LinkedListNode node, T item) {
            if (node.values.Length == node.count) {
                // A full node is split by moving its smaller half into a new node that is linked
                // in before it. For example, with size 8 and [80,70,60,50,40,30,20,10], the new
                // node takes [40,30,20,10] and the old node keeps [80,70,60,50].
                var itemsToDelete = node.values.Length / 2;
                var itemsToKeep = node.values.Length - itemsToDelete;
                var newNode = new LinkedListNode(nodeSize);
                if (node.prev == null) {
                    head = newNode;
                }
                else {
                    node.prev.next = newNode;
                }
                newNode.prev = node.prev;
                newNode.next = node;
                node.prev = newNode;
                for (var i = 0; i < itemsToDelete; i++) {
                    newNode.values[i] = node.values[itemsToKeep + i];
                    node.values[itemsToKeep + i] = default(T);
                }
                node.count -= itemsToDelete;
                newNode.count = itemsToDelete;
                // An item below the new node's maximum belongs to the smaller half. For example,
                // 35 goes to the new node, while 45 stays in the old one, which now has room.
                if (comp.Compare(item, newNode.values[0]) < 0) {
                    // the new item belongs to the new node
                    node = newNode;
                }
            }
            Count++;
            node.count++;
            // Counting down from the newly freed last slot, smaller values are shifted right until
            // a value at least as large as the item is found. The item goes in just after that
            // value, or at index 0 if the loop finishes.
            for (var i = node.count - 1; i > 0; i--) {
                if (comp.Compare(node.values[i - 1], item) < 0) {
                    node.values[i] = node.values[i - 1];
                }
                else {
                    node.values[i] = item;
                    return;
                }
            }
            node.values[0] = item;
        }

        public void Clear() {
            Count = 0;
            head = null;
        }

        public bool Dequeue(out T item) {
            if (head != null) {
                Count--;
                // The last filled slot of head is the smallest value. The slot is reset to default
                // so the node no longer keeps a reference to the item.
                head.count--;
                item = head.values[head.count];
                head.values[head.count] = default(T);
                if (head.count == 0) {
                    head = head.next;
                    if (head != null) {
                        head.prev = null;
                    }
                }
                return true;
            }
            item = default(T);
            return false;
        }

        public class LinkedListNode {

            public LinkedListNode next, prev;
            public int count;
            public T[] values;

            public LinkedListNode(int size) {
                if (size <= 7) {
                    throw new ArgumentException("size must be larger then 7", "size");
                }
                values = new T[size];
            }
        }
    }
    
}
