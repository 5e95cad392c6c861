using System.Collections.Generic;
using System;

namespace DataStructures
{
    /// <summary>
    /// A simple priority queue implementation optimized for use with pathfinding algorithms.
    /// </summary>
    /// <typeparam name="T">The type that is stored within the priority queue. Must inherit from PriorityQueueItem.</typeparam>
    public class FastPriorityQueue<T> where T : PriorityQueueItem
    {
        #region Fields
        // The array that holds the nodes in the queue (using a 1 indexed array instead of 0 indexed).
        private T[] m_Nodes;
        // The number of nodes within the queue.
        private int m_Count;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// This will initialize a new FastPriorityQueue such that it can hold the maximum amount
        /// of items for the provided amount.
        /// </summary>
        /// <param name="count">The count.</param>
        public FastPriorityQueue(int count)
        {
            // Slot 0 stays unused so a parent is index/2 and its children are 2i and 2i+1.
            m_Nodes = new T[count + 1];
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the count of this instance.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return m_Count; }
        }

        /// <summary>
        /// Gets the max size of this instance.
        /// </summary>
        /// <value>The max size.</value>
        public int MaxSize
        {
            get { return m_Nodes.Length - 1; }
        }

        /// <summary>
        /// Gets the first.
        /// </summary>
        /// <value>The first.</value>
        public T First
        {
            // Lowest Priority value is first; returns null on an empty queue instead of throwing.
            get { return m_Nodes[1]; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// This method will clear all items from the queue.
        /// </summary>
        public void Clear()
        {
            Array.Clear(m_Nodes, 1, m_Count);
            m_Count = 0;
        }

        public bool Contains(T node)
        {
            // Checks the slot the node claims to be in. A node that has never been queued has
            // index 0, and slot 0 is always null, so it reports false.
            return m_Nodes[node.QueueIndex] == node;
        }

        /// <summary>
        /// This method will add a given node to the queue with a given priority.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="priority">The priority.</param>
        public void Enqueue(T node, float priority)
        {
            // There is no capacity check: enqueuing past MaxSize throws IndexOutOfRangeException,
            // so call Resize first.
            node.Priority = priority;
            m_Count++;
            m_Nodes[m_Count] = node;
            node.QueueIndex = m_Count;
            this.CascadeUp(m_Nodes[m_Count]);
        }

        /// <summary>
        /// This method will dequeue the Head of the queue as well as put the last item in the queue into the head position.
        /// </summary>
        /// <returns></returns>
        public T Dequeue()
        {
            // Calling this on an empty queue leads Remove to dereference a null node.
            T item = m_Nodes[1];
            this.Remove(item);
            return item;
        }

        /// <summary>
        /// This method will resize the queue.
        /// </summary>
        /// <param name="count">The count.</param>
        public void Resize(int count)
        {
            // Shrinking below Count discards the trailing nodes, but m_Count is not lowered to
            // match.
            T[] nodes = new T[count + 1];
            int actual = Math.Min(count, m_Count);
            for (int i = 1; i <= actual; i++)
                nodes[i] = m_Nodes[i];
            m_Nodes = nodes;
        }

        /// <summary>
        /// This method will force the node to get resorted. You MUST use this method if you have changed a node's priority.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="priority">The priority.</param>
        public void UpdatePriority(T node, float priority)
        {
            node.Priority = priority;
            this.OnNodeUpdated(node);
        }

        /// <summary>
        /// This method will remove a node from within the queue.
        /// </summary>
        /// <param name="node">Node to remove.</param>
        public void Remove(T node)
        {
            // Removing the last slot cannot break heap order, so no re-sort is needed.
            if (node.QueueIndex == m_Count) // If the node is already the last node, we can just remove it
            {
                m_Nodes[m_Count] = null;
                m_Count--;
                return;
            }
            T formerLastNode = m_Nodes[m_Count];
            this.Swap(node, formerLastNode);
            m_Nodes[m_Count] = null;
            m_Count--;
            // The moved node may be smaller than its new parent or larger than its children, so it
            // is re-sorted in whichever direction applies.
            this.OnNodeUpdated(formerLastNode);
        }

        #region Helper Functions

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 1; i <= m_Count; i++)
                yield return m_Nodes[i];
        }

        public bool IsValidQueue()
        {
            // Diagnostic only; checks every parent-child pair in O(n).
            for (int i = 0; i < m_Nodes.Length; i++)
            {
                if (m_Nodes[i] != null)
                {
                    int childLeftIndex = 2 * i;
                    if (childLeftIndex < m_Nodes.Length && m_Nodes[childLeftIndex] != null && HasHigherPriority(m_Nodes[childLeftIndex], m_Nodes[i]))
                        return false;

                    int childRightIndex = childLeftIndex + 1;
                    if (childRightIndex < m_Nodes.Length && m_Nodes[childRightIndex] != null && HasHigherPriority(m_Nodes[childRightIndex], m_Nodes[i]))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This method will swap two nodes within the queue.
        /// </summary>
        /// <param name="node1">Item 1</param>
        /// <param name="node2">Item 2</param>
        private void Swap(T node1, T node2)
        {
            // Swap the nodes.
            m_Nodes[node1.QueueIndex] = node2;
            m_Nodes[node2.QueueIndex] = node1;

            // Swap their indicies.
            int nodeIndex = node1.QueueIndex;
            node1.QueueIndex = node2.QueueIndex;
            node2.QueueIndex = nodeIndex;
        }

        /// <summary>
        /// This method will cascade a node up within it's parent.
        /// </summary>
        /// <param name="node">The node</param>
        private void CascadeUp(T node)
        {
            //aka Heapify-up
            int parent = node.QueueIndex >> 1;
            while (parent >= 1)
            {
                T parentNode = m_Nodes[parent];
                if (HasHigherPriority(parentNode, node))
                    break;

                //Node has lower priority value, so move it up the heap
                this.Swap(node, parentNode);

                parent = node.QueueIndex >> 1;
            }
        }

        /// <summary>
        /// This method will check if the given items has a higher priorty over the other.
        /// </summary>
        /// <param name="higher">Other.</param>
        /// <param name="lower">Self.</param>
        /// <returns></returns>
        private bool HasHigherPriority(T higher, T lower)
        {
            // Smaller values win, so this is a min-heap. Equal priorities count as not higher, so
            // ties do not swap.
            return (higher.Priority < lower.Priority);
        }
        private void CascadeDown(T node)
        {
            //aka Heapify-down
            T newParent;
            // The node is written only once, when its final slot is known; the children that pass
            // it are shifted up as the loop goes.
            int finalQueueIndex = node.QueueIndex;
            while (true)
            {
                newParent = node;
                int childLeftIndex = 2 * finalQueueIndex;

                // Check if the left-child is higher-priority than the current node
                if (childLeftIndex > m_Count)
                {
                    // This could be placed outside the loop, but then we'd have to check newParent != node twice
                    node.QueueIndex = finalQueueIndex;
                    m_Nodes[finalQueueIndex] = node;
                    break;
                }

                T childLeft = m_Nodes[childLeftIndex];
                if (HasHigherPriority(childLeft, newParent))
                {
                    newParent = childLeft;
                }

                // Check if the right-child is higher-priority than either the current node or the left child
                int childRightIndex = childLeftIndex + 1;
                if (childRightIndex <= m_Count)
                {
                    T childRight = m_Nodes[childRightIndex];
                    if (HasHigherPriority(childRight, newParent))
                    {
                        newParent = childRight;
                    }
                }

                // If either of the children has higher (smaller) priority, swap and continue cascading
                if (newParent != node)
                {
                    // Move new parent to its new index.  node will be moved once, at the end
                    // Doing it this way is one less assignment operation than calling Swap()
                    m_Nodes[finalQueueIndex] = newParent;

                    int newParentIndex = newParent.QueueIndex;
                    newParent.QueueIndex = finalQueueIndex;

                    finalQueueIndex = newParentIndex;
                }
                else
                {
                    // See note above
                    node.QueueIndex = finalQueueIndex;
                    m_Nodes[finalQueueIndex] = node;
                    break;
                }
            }
        }

        /// <summary>
        /// This method will collate all items back into the queue after one of it's items has been changed.
        /// </summary>
        /// <param name="node">Node that has been modified.</param>
        private void OnNodeUpdated(T node)
        {
            //Bubble the updated node up or down as appropriate
            int parentIndex = node.QueueIndex >> 1;
            // For the root the parent index is 0, which reads the unused null slot; the
            // parentIndex > 0 check stops it from being compared.
            T parentNode = m_Nodes[parentIndex];

            if (parentIndex > 0 && HasHigherPriority(node, parentNode))
            {
                this.CascadeUp(node);
            }
            else
            {
                //Note that CascadeDown will be called if parentNode == node (that is, node is the root node of the queue)
                this.CascadeDown(node);
            }
        }

        #endregion Helper Functions

        #endregion Methods
    }
}
