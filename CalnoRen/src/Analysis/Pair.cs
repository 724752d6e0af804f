namespace CalnoRen.Analysis
{
    /// <summary>
    /// Two values kept together, such as a value and its index.
    /// </summary>
    internal class Pair<T1, T2>
    {
        private readonly T1 first;
        private readonly T2 second;

        public Pair(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }

        public T1 GetFirst() => first;

        public T2 GetSecond() => second;
    }
}
