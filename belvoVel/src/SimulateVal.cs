using System;

/// <summary>
/// C# implementation of VB Val() function
/// </summary>
public static class SimulateVal
{   
           
    /// <summary>
    /// C# implementation of VB Val() function
    /// </summary>
    public static double Val(string expression)
    {
        if (expression == null)
            return 0;

        // Tries shorter and shorter prefixes until one parses. For example, "12abc" tries "12abc",
        // "12ab" and "12a", then returns 12. The cost is quadratic in length.
        for (int i = expression.Length; i > 0; i--)
        {
            double retNum;

            bool success = double.TryParse(expression.Substring(0, i), out retNum);
            if (success)
                return retNum;
        }

        // An empty string, or a string with no numeric prefix, gives 0.
        return 0;
    }

    /// <summary>
    /// C# implementation of VB Val() function
    /// </summary>
    public static double Val(object expression)
    {
        if (expression == null)
            return 0;

        double number;
        if (double.TryParse(expression.ToString(), out number))
            return number;
       
        bool boolean;
        // True maps to -1 and false to 0.
        if (bool.TryParse(expression.ToString(), out boolean))
            return boolean ? -1 : 0;

        DateTime date;
        // A date string returns only its day of the month. For example, "2020-03-15" gives 15.
        if (DateTime.TryParse(expression.ToString(), out date))
            return date.Day;

        return 0;
    }

    /// <summary>
    /// C# implementation of VB Val() function
    /// </summary>
    public static int Val(char expression)
    {
        int returnValue;
        // Only the digits 0 through 9 map to their value. Every other character gives 0.
        if (int.TryParse(expression.ToString(), out returnValue))
            return returnValue;

        return 0;
    }
}
