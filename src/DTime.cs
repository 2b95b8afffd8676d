using System;

/// <summary>
/// A date and time. Where a bound is asked for, a null DTime means no bound.
/// </summary>
public class DTime
{
    public readonly DateTime Value;

    public DTime(DateTime value)
    {
        Value = value;
    }
}
