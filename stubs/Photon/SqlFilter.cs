// Stand-in for the Photon server's SQL lobby filter: the WHERE clause a client sends, evaluated on a room's lobby properties.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>Conditions on the properties C0…C9 (= or == a number or 'string', LIKE a 'pattern') joined by AND, as the game's filters are written.</summary>
internal class SqlFilter
{
    /// <summary>
    /// The Photon server's SQL lobby evaluates a full SQLite WHERE clause, with OR, parentheses and
    /// comparisons such as &lt; and &gt;. This stub tokenises only quoted strings, numbers, words,
    /// = and ==, so any other operator makes a FormatException here.
    /// </summary>
    static readonly Regex TokenPattern = new Regex(@"\s*(?:(?<s>'(?:[^']|'')*')|(?<n>-?\d+(?:\.\d+)?)|(?<w>[A-Za-z_][A-Za-z0-9_]*)|(?<o>==|=))");

    readonly List<string> tokens = new List<string>();
    readonly Hashtable properties;
    int position;

    SqlFilter(string sql, Hashtable properties)
    {
        this.properties = properties;
        int index = 0;
        while (index < sql.Length)
        {
            if (sql.Substring(index).Trim().Length == 0)
            {
                break;
            }
            Match match = TokenPattern.Match(sql, index);
            if (!match.Success || match.Index != index)
            {
                throw new FormatException("Invalid SQL near '" + sql.Substring(index) + "'.");
            }
            tokens.Add(match.Value.Trim());
            index += match.Length;
        }
    }

    /// <summary>True when the room's lobby properties satisfy the filter; an empty filter takes every room.</summary>
    internal static bool Matches(string sql, Hashtable properties)
    {
        if (string.IsNullOrWhiteSpace(sql))
        {
            return true;
        }
        var filter = new SqlFilter(sql, properties);
        bool result = filter.Condition();
        // Conditions can be joined only by AND here. The Photon server's filter also accepts OR
        // and NOT.
        while (filter.Accept("AND"))
        {
            result &= filter.Condition();
        }
        if (filter.position != filter.tokens.Count)
        {
            throw new FormatException("Unexpected '" + filter.tokens[filter.position] + "' in SQL filter.");
        }
        return result;
    }

    /// <summary>Equal values, with numbers and enums compared by their value.</summary>
    internal static bool SameValue(object a, object b)
    {
        double x, y;
        if (Number(a, out x) && Number(b, out y))
        {
            return x == y;
        }
        return Equals(a, b);
    }

    static bool Number(object value, out double number)
    {
        number = 0;
        if (value == null || value is string)
        {
            return false;
        }
        if (value is Enum || value is bool || value is IConvertible)
        {
            number = Convert.ToDouble(value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value, CultureInfo.InvariantCulture);
            return true;
        }
        return false;
    }

    string Peek => position < tokens.Count ? tokens[position] : null;

    bool Accept(string word)
    {
        if (Peek != null && string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase))
        {
            position++;
            return true;
        }
        return false;
    }

    bool Condition()
    {
        object left = properties[Next()];
        if (Accept("LIKE"))
        {
            string text = left as string;
            string pattern = Operand() as string;
            return text != null && pattern != null && Regex.IsMatch(text, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
        if (!Accept("=") && !Accept("=="))
        {
            throw new FormatException("Expected LIKE, = or == in SQL filter.");
        }
        object right = Operand();
        return left != null && right != null && SameValue(left, right);
    }

    string Next()
    {
        if (Peek == null)
        {
            throw new FormatException("SQL filter ends too early.");
        }
        return tokens[position++];
    }

    object Operand()
    {
        string token = Next();
        if (token.StartsWith("'"))
        {
            return token.Substring(1, token.Length - 2).Replace("''", "'");
        }
        return double.Parse(token, CultureInfo.InvariantCulture);
    }
}
