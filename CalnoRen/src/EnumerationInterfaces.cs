/// <summary>
/// Minimal enumeration contracts: a source creates an enumerator, which advances with MoveNext,
/// returns Current (untyped or typed), can Reset, and is freed through Release.
/// </summary>
internal interface IEnumerableBase
{
    IEnumerator2 CreateEnumerator();
}

internal interface IEnumerator2
{
    bool MoveNext();
    object Current();
    void Reset();
}

internal interface ISequence<T> : IEnumerableBase
{
    IEnumerator3<T> GetEnumerator();
}

internal interface IEnumerator3<T> : IEnumerator2, IDisposer
{
    new T Current();
}

internal interface IDisposer
{
    void Release();
}
