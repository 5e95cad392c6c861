/*
 * Carries the priority and heap slot index that FastPriorityQueue keeps for each item.
 */
namespace DataStructures
{
    public class PriorityQueueItem
    {
        #region Properties
        public float Priority { get; protected internal set; }
        public int QueueIndex { get; internal set; }
        #endregion Properties
    }
}
