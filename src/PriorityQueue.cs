using System.Collections.Generic;
using System.Linq;

public class PriorityQueue<T>
{
    /// <summary>
    /// SortedDictionary orders keys ascending, so the lowest number is dequeued first. Items with
    /// equal priority come out in insertion order.
    /// </summary>
    SortedDictionary<int, Queue<T>> queue = new SortedDictionary<int, Queue<T>>();
    
    public void Add(T item, int priority)
    {
        if (!queue.ContainsKey(priority))
            queue[priority] = new Queue<T>();
        queue[priority].Enqueue(item);
    }

    /// Returns the priority value of the item that is next for dequeueing.
    public int PeekPriority()
    {
        // Throws InvalidOperationException when the queue is empty.
        return queue.First().Key;
    }

    /// Returns and removes the item with highest priority.
    public T Dequeue()
    {
        if (!queue.Any())
            return default(T);
        var first = queue.First();
        var retVal = first.Value.Dequeue();
        // Empty buckets are removed, so First always finds an item.
        if (!first.Value.Any())
            queue.Remove(first.Key);
        return retVal;
    }
    
    /// Returns true if there are no elements in the queue.
    public bool IsEmpty()
    {
        return !queue.Any(pair => pair.Value.Any());
    }
}
