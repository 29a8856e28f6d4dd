/// <summary>
/// An int kept in memory masked with a per-instance key, so the score and turns left cannot be
/// found and edited by simple memory search.
/// </summary>
public class SlightlyProtectedInt
{
    private static readonly System.Random KeySource = new System.Random();

    private readonly int _key;
    private int _maskedValue;

    public SlightlyProtectedInt()
    {
        lock (KeySource)
        {
            _key = KeySource.Next();
        }
        _maskedValue = _key;
    }

    public int Value
    {
        get { return _maskedValue ^ _key; }
        set { _maskedValue = value ^ _key; }
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}
