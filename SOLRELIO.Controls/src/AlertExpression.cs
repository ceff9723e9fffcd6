/*
 * Evaluates alert conditions written as boolean expressions over named items, using And, Or, Not
 * and parentheses. Evaluate stores the item collection it is given and passes the text to Resolve.
 * Resolve gets prefix tokens from ExpressionParser, builds a LINQ expression tree in which each
 * operand calls IsAlertActive, then compiles and runs it. IsAlertActive reads the stored
 * collection, so it sees only the values from the most recent Evaluate call that had a collection.
 * Parse works on its own: it splits an expression and records its operand names in FeatureList.
 */
using SOLRELIO.Data;
using SOLRELIO.Feature;
using SOLRELIO.Util;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SOLRELIO.Controls
{
    public class AlertExpression : IExpression
    {
        private ILogger _Log;

        /// <summary>
        /// Parse keeps the expression here, with spaces added around each parenthesis.
        /// </summary>
        private string _Expression;

        /// <summary>
        /// Operand names found by the last Parse. Each call replaces the list, and an operand that
        /// appears more than once is listed more than once.
        /// </summary>
        private List<string> _FeatureList;

        /// <summary>
        /// Set by Evaluate when it gets a non-null collection, and kept afterwards. IsAlertActive
        /// reads it while Resolve runs, and it stays null until the first such call.
        /// </summary>
        private ItemValueResultCollection _ItemValueCollection;

        public List<string> FeatureList
        {
            get
            {
                return _FeatureList;
            }
            set
            {
                _FeatureList = value;
            }
        }

        public AlertExpression(ILogger log)
        {
            _Log = log;
        }

        /// <summary>
        /// Returns true only when the named item exists and its value's text is exactly "1". A
        /// missing name, a null entry or value, "0" or any other text gives false, and of these
        /// only a null value is logged.
        /// </summary>
        private bool IsAlertActive(string name)
        {
            ItemValueResult itemValueResult = null;
            bool flag = false;
            if ((_ItemValueCollection == null ? false : _ItemValueCollection.Contains(name)))
            {
                itemValueResult = _ItemValueCollection[name];
                if (itemValueResult != null)
                {
                    object Value = itemValueResult.Value;
                    if ((Value == null ? false : Value.ToString() == "1" || Value.ToString() == "0"))
                    {
                        flag = (Value.ToString() == "1" ? true : false);
                    }
                    if (Value != null && !bool.TryParse(flag.ToString(), out flag))
                    {
                        _Log.Error("AlertExpression :: IsAlertActive : tryparse failed for result value");
                    }
                    else if (Value == null)
                    {
                        _Log.Error("AlertExpression :: IsAlertActive : result value is null");
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Tokens are reversed before the scan, so operands go into _FeatureList in reverse order
        /// of appearance: "A And (B Or Not C)" yields C, B, A. Keyword matching is case-sensitive,
        /// so "and" is taken as an operand.
        /// </summary>
        public void Parse(string Expression)
        {
            _FeatureList = new List<string>();
            // Padding each parenthesis with spaces lets the split below treat it as its own token,
            // even when it is written against a name.
            _Expression = Expression.Replace("(", " ( ");
            _Expression = _Expression.Replace(")", " ) ");
            string[] strArrays = _Expression.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Array.Reverse(strArrays);
            Stack<string> strs = new Stack<string>();
            List<string> strs1 = new List<string>();
            for (int i = 0; i < strArrays.Length; i++)
            {
                string str = strArrays[i];
                if (str != null)
                {
                    switch (str)
                    {
                        // Because the tokens are reversed, "(" closes a group here: operators are
                        // popped until the matching ")" is taken off the stack.
                        case "(":
                            {
                                bool flag = false;
                                while (!flag && strs.Count > 0)
                                {
                                    string str5 = strs.Pop();
                                    if (str5 != ")")
                                    {
                                        strs1.Add(str5);
                                    }
                                    else
                                    {
                                        flag = true;
                                    }
                                }
                                continue;
                            }
                        case ")":
                            {
                                strs.Push(str);
                                continue;
                            }
                        // And first moves a pending Not off the stack. Or, below, also moves a
                        // pending And.
                        case "And":
                            {
                                if (strs.Count > 0 && strs.Peek() == "Not")
                                {
                                    strs1.Add(strs.Pop());
                                }
                                strs.Push(str);
                                continue;
                            }
                        case "Or":
                            {
                                if (strs.Count > 0 && (strs.Peek() == "And" || strs.Peek() == "Not"))
                                {
                                    strs1.Add(strs.Pop());
                                }
                                strs.Push(str);
                                continue;
                            }
                        case "Not":
                            {
                                strs.Push(str);
                                continue;
                            }
                    }
                }
                // Every token other than the five keywords counts as an operand.
                this._FeatureList.Add(str);
                strs1.Add(str);
            }
            while (strs.Count != 0)
            {
                strs1.Add(strs.Pop());
            }
        }

        /// <summary>
        /// For example, the prefix tokens And A Or B C are read as C, then B, then Or builds B
        /// OrElse C, then A, then And builds A AndAlso (B OrElse C). The operand popped first,
        /// nearest the operator, becomes the left side. Every call builds and compiles a new
        /// delegate.
        /// </summary>
        public bool Resolve(string expressionString)
        {
            Guard.StringNotNullOrEmpty(expressionString, "expressionString");
            ExpressionParser expressionParser = new ExpressionParser(expressionString);
            string[] strArrays = expressionParser.PrefixArray;
            // Each operand node invokes this lambda with the operand text as a constant. Item
            // lookups therefore happen when the compiled delegate runs, not while the tree is
            // built.
            Expression<Func<string, bool>> expression0 = (string name) => IsAlertActive(name);
            Stack<Expression> expressions = new Stack<Expression>();
            // Prefix tokens are read right to left, so each operator takes the operands just
            // built for it and nested groups combine in the written order. Too few operands for an
            // operator, or an empty token list, makes Pop throw InvalidOperationException.
            for (int i = strArrays.Length - 1; i >= 0; i--)
            {
                string str = strArrays[i];
                if (!(str == "And") && !(str == "Or") && !(str == "Not"))
                {
                    Expression[] expressionArray1 = new Expression[1];
                    expressionArray1[0] = Expression.Constant(str);
                    expressions.Push(Expression.Invoke(expression0, expressionArray1));
                }
                else if (str == "Not")
                {
                    expressions.Push(Expression.Not(expressions.Pop()));
                }
                else
                {
                    Expression left = expressions.Pop();
                    Expression right = expressions.Pop();
                    // AndAlso and OrElse short-circuit, so later items may not be looked up.
                    expressions.Push(str == "And" ? Expression.AndAlso(left, right) : Expression.OrElse(left, right));
                }
            }
            Expression<Func<bool>> lambda = Expression.Lambda<Func<bool>>(expressions.Pop(), new ParameterExpression[0]);
            return lambda.Compile()();
        }

        /// <summary>
        /// A null collection is logged and gives false without parsing. Otherwise the collection
        /// replaces the stored one before Resolve runs.
        /// </summary>
        public bool Evaluate(string expression, ItemValueResultCollection resultCollection)
        {
            if (resultCollection == null)
            {
                _Log.Error("AlertExpression :: Evaluate : tryparse failed for result value");
                return false;
            }
            _ItemValueCollection = resultCollection;
            return Resolve(expression);
        }

        /// <summary>
        /// Returns true for any input without reading the expression.
        /// </summary>
        public bool Evaluate(string expression)
        {
            return true;
        }
    }
}
