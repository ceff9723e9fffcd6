using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLRELIO.Util
{
    /// <summary>
    /// Parses a condition such as "A And Not (B Or C)" (also written with &amp;&amp;, || and !):
    /// PrefixArray is the condition in prefix order with the operators And, Or and Not (Not binds
    /// tightest, then And, then Or), FeatureList the names in it, each once, in order.
    /// </summary>
    public class ExpressionParser
    {
        private const string And = "And";
        private const string Or = "Or";
        private const string Not = "Not";

        private readonly List<string> _Tokens;
        private readonly List<string> _Prefix = new List<string>();
        private int _Position;

        public ExpressionParser(string expression)
        {
            _Tokens = Tokenize(expression ?? string.Empty);
            if (_Tokens.Count > 0)
                ParseOr();
            FeatureList = _Tokens.Where(token => !IsOperator(token) && token != "(" && token != ")").Distinct().ToList();
            PrefixArray = _Prefix.ToArray();
        }

        public string[] PrefixArray { get; private set; }

        public List<string> FeatureList { get; private set; }

        /// <summary>Or: the prefix of each operand is emitted after the operator.</summary>
        private void ParseOr()
        {
            int start = _Prefix.Count;
            ParseAnd();
            while (Peek() == Or)
            {
                _Position++;
                _Prefix.Insert(start, Or);
                ParseAnd();
            }
        }

        private void ParseAnd()
        {
            int start = _Prefix.Count;
            ParseNot();
            while (Peek() == And)
            {
                _Position++;
                _Prefix.Insert(start, And);
                ParseNot();
            }
        }

        private void ParseNot()
        {
            if (Peek() == Not)
            {
                _Position++;
                _Prefix.Add(Not);
                ParseNot();
                return;
            }
            string token = Peek();
            if (token == null)
                return;
            _Position++;
            if (token == "(")
            {
                ParseOr();
                if (Peek() == ")")
                    _Position++;
            }
            else if (token != ")")
            {
                _Prefix.Add(token);
            }
        }

        private string Peek()
        {
            return _Position < _Tokens.Count ? _Tokens[_Position] : null;
        }

        private static bool IsOperator(string token)
        {
            return token == And || token == Or || token == Not;
        }

        /// <summary>Splits at blanks and brackets; operators in either spelling become And, Or, Not.</summary>
        private static List<string> Tokenize(string expression)
        {
            string spaced = new StringBuilder(expression)
                .Replace("&&", " And ").Replace("||", " Or ").Replace("!", " Not ")
                .Replace("(", " ( ").Replace(")", " ) ").ToString();
            List<string> tokens = new List<string>();
            foreach (string word in spaced.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.Equals(word, And, StringComparison.OrdinalIgnoreCase))
                    tokens.Add(And);
                else if (string.Equals(word, Or, StringComparison.OrdinalIgnoreCase))
                    tokens.Add(Or);
                else if (string.Equals(word, Not, StringComparison.OrdinalIgnoreCase))
                    tokens.Add(Not);
                else
                    tokens.Add(word);
            }
            return tokens;
        }
    }
}
