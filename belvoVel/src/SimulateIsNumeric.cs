/// <summary>
/// C# implementation of VB IsNumeric() function
/// </summary>
public static class SimulateIsNumeric
{
    /// <summary>
    /// C# implementation of VB IsNumeric() function
    /// </summary>
    public static bool IsNumeric(object expression)
    {
        if (expression == null)
            return false;

        double number;
        // Parsing uses the current culture, so the thousands and decimal separators depend on the
        // server locale.
        if (double.TryParse(expression.ToString(), out number))
            return true;

        bool boolean;
        // "True" and "false" count as numeric here.
        if (bool.TryParse(expression.ToString(), out boolean))
            return true;

        return false;
    }
}
