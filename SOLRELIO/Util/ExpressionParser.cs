using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLRELIO.Util
{
    /// <summary>
    /// Parses a condition such as "A And Not (B Or C)" (also written with &amp;&amp;, || and !):
    /// PrefixArray is the condition in prefix order with the operators And, Or and Not (Not binds
    /// tightest, then And, then Or), FeatureList the names in it, each once, in order. Of the two
    /// operands of And and Or, a plain name (or negated name) is written first.
    /// </summary>
    public class ExpressionParser
    {
        private const string And = "And";
        private const string Or = "Or";
        private const string Not = "Not";

        private readonly List<string> _Tokens;
        private int _Position;

        public ExpressionParser(string expression)
        {
            _Tokens = Tokenize(expression ?? string.Empty);
            List<string> prefix = new List<string>();
            Node root = _Tokens.Count > 0 ? ParseOr() : null;
            if (root != null)
                root.WritePrefix(prefix);
            PrefixArray = prefix.ToArray();
            FeatureList = _Tokens.Where(token => !IsOperator(token) && token != "(" && token != ")").Distinct().ToList();
        }

        public string[] PrefixArray { get; private set; }

        public List<string> FeatureList { get; private set; }

        private Node ParseOr()
        {
            Node left = ParseAnd();
            while (Peek() == Or)
            {
                _Position++;
                left = Node.Combine(Or, left, ParseAnd());
            }
            return left;
        }

        private Node ParseAnd()
        {
            Node left = ParseNot();
            while (Peek() == And)
            {
                _Position++;
                left = Node.Combine(And, left, ParseNot());
            }
            return left;
        }

        private Node ParseNot()
        {
            string token = Peek();
            if (token == null)
                return null;
            _Position++;
            if (token == Not)
            {
                Node operand = ParseNot();
                return operand == null ? null : new Node { Operator = Not, Left = operand };
            }
            if (token == "(")
            {
                Node inner = ParseOr();
                if (Peek() == ")")
                    _Position++;
                return inner;
            }
            return token == ")" || IsOperator(token) ? null : new Node { Name = token };
        }

        /// <summary>A name, or an operator over one or two operands.</summary>
        private class Node
        {
            public string Name;
            public string Operator;
            public Node Left;
            public Node Right;

            /// <summary>A name, possibly negated.</summary>
            private bool IsPlain
            {
                get { return Name != null || (Operator == Not && Left.IsPlain); }
            }

            public static Node Combine(string op, Node left, Node right)
            {
                if (left == null || right == null)
                    return left ?? right;
                // And and Or are commutative: the plain operand goes first.
                return !left.IsPlain && right.IsPlain
                    ? new Node { Operator = op, Left = right, Right = left }
                    : new Node { Operator = op, Left = left, Right = right };
            }

            public void WritePrefix(List<string> prefix)
            {
                if (Name != null)
                {
                    prefix.Add(Name);
                    return;
                }
                prefix.Add(Operator);
                Left.WritePrefix(prefix);
                if (Right != null)
                    Right.WritePrefix(prefix);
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
