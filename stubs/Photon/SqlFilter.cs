// Stand-in for the Photon server's SQL lobby filter: the WHERE clause a client sends, evaluated on a room's lobby properties.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>Comparisons (=, ==, !=, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=, LIKE), AND, OR, NOT and parentheses over numbers, 'strings' and the properties C0…C9.</summary>
internal class SqlFilter
{
    static readonly Regex TokenPattern = new Regex(@"\s*(?:(?<s>'(?:[^']|'')*')|(?<n>-?\d+(?:\.\d+)?)|(?<w>[A-Za-z_][A-Za-z0-9_]*)|(?<o>==|!=|<>|<=|>=|=|<|>|\(|\)))");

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
        bool result = Truth(filter.Or());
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

    static bool Truth(object value)
    {
        double number;
        return value is bool ? (bool)value : Number(value, out number) && number != 0;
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

    object Or()
    {
        object left = And();
        while (Accept("OR"))
        {
            object right = And();
            left = Truth(left) || Truth(right);
        }
        return left;
    }

    object And()
    {
        object left = Not();
        while (Accept("AND"))
        {
            object right = Not();
            left = Truth(left) && Truth(right);
        }
        return left;
    }

    object Not()
    {
        return Accept("NOT") ? (object)!Truth(Not()) : Comparison();
    }

    object Comparison()
    {
        object left = Operand();
        bool negate = Accept("NOT");
        if (Accept("LIKE"))
        {
            string text = left as string;
            string pattern = Operand() as string;
            bool like = text != null && pattern != null && Regex.IsMatch(text, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return negate ? !like : like;
        }
        if (negate)
        {
            throw new FormatException("NOT must be followed by LIKE here.");
        }
        string op = Peek;
        if (op != "=" && op != "==" && op != "!=" && op != "<>" && op != "<" && op != ">" && op != "<=" && op != ">=")
        {
            return left;
        }
        position++;
        object right = Operand();
        if (left == null || right == null)
        {
            return false;
        }
        int order;
        double x, y;
        if (Number(left, out x) && Number(right, out y))
        {
            order = x.CompareTo(y);
        }
        else if (left is string && right is string)
        {
            order = string.CompareOrdinal((string)left, (string)right);
        }
        else
        {
            return false;
        }
        switch (op)
        {
            case "<": return order < 0;
            case ">": return order > 0;
            case "<=": return order <= 0;
            case ">=": return order >= 0;
            case "!=":
            case "<>": return order != 0;
            default: return order == 0;
        }
    }

    object Operand()
    {
        string token = Peek;
        if (token == null)
        {
            throw new FormatException("SQL filter ends too early.");
        }
        position++;
        if (token == "(")
        {
            object value = Or();
            if (!Accept(")"))
            {
                throw new FormatException("Missing ')' in SQL filter.");
            }
            return value;
        }
        if (token.StartsWith("'"))
        {
            return token.Substring(1, token.Length - 2).Replace("''", "'");
        }
        if (char.IsDigit(token[0]) || token[0] == '-')
        {
            return double.Parse(token, CultureInfo.InvariantCulture);
        }
        if (string.Equals(token, "NULL", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        if (!char.IsLetter(token[0]) && token[0] != '_')
        {
            throw new FormatException("Unexpected '" + token + "' in SQL filter.");
        }
        return properties[token];
    }
}
