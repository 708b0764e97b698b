namespace ChatManagerShared
{
    /// <summary>
    /// Unique, increasing ids: milliseconds since 2020 shifted left 12 bits, plus a sequence
    /// within the millisecond.
    /// </summary>
    public static class IdGenerator2
    {
        private static readonly long Epoch = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
        private static readonly object Lock = new object();
        private static long LastId;

        public static long NextId()
        {
            lock (Lock)
            {
                long id = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - Epoch) << 12;
                LastId = id > LastId ? id : LastId + 1;
                return LastId;
            }
        }
    }

    public class RandomGenerator
    {
        /// <summary>A whole number from min to max, both included.</summary>
        public int RandomNumber(int min, int max)
        {
            return Random.Shared.Next(min, max + 1);
        }
    }
}
