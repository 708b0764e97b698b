// Stand-in for the PriorityQueues package, which no registry serves: the two types the agent's
// outbox uses, handing the work to System.Collections.Generic.PriorityQueue. Newtonsoft writes a
// queue as the list of its items, lowest priority first.
using System.Collections;

namespace PriorityQueues
{
    public interface IPriorityQueue<TElement, TPriority> : IEnumerable<TElement>
    {
        int Count { get; }
        TElement Peek { get; }
        void Enqueue(TElement element, TPriority priority);
        TElement Dequeue();
    }

    public class BinaryHeap<TElement, TPriority> : IPriorityQueue<TElement, TPriority>
    {
        private readonly PriorityQueue<TElement, TPriority> queue = new();

        public int Count => queue.Count;

        public TElement Peek => queue.TryPeek(out var element, out _) ? element : default;

        public void Enqueue(TElement element, TPriority priority) => queue.Enqueue(element, priority);

        public TElement Dequeue() => queue.Dequeue();

        public IEnumerator<TElement> GetEnumerator() =>
            queue.UnorderedItems.OrderBy(item => item.Priority, queue.Comparer).Select(item => item.Element).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
