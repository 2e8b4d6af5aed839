/// <summary>
/// Generic mutable holders for one, two or three values of any types. Each value is a settable
/// property, and the parameterless constructor leaves every value at its type's default, so callers
/// can group related values into a single object and pass it around.
/// </summary>
public class DataHolder<T>
{
    public DataHolder() { }

    public DataHolder(T value)
    {
        Value = value;
    }

    public T Value { get; set; }
}

public class DataHolder<T1, T2>
{
    public DataHolder() { }

    public DataHolder(T1 value1, T2 value2)
    {
        Value1 = value1;
        Value2 = value2;
    }

    public T1 Value1 { get; set; }
    public T2 Value2 { get; set; }
}

public class DataHolder<T1, T2, T3>
{
    public DataHolder() { }

    public DataHolder(T1 value1, T2 value2, T3 value3)
    {
        Value1 = value1;
        Value2 = value2;
        Value3 = value3;
    }

    public T1 Value1 { get; set; }
    public T2 Value2 { get; set; }
    public T3 Value3 { get; set; }
}
