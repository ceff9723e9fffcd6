namespace SOLRELIO.Controls
{
    /// <summary>
    /// Expression evaluation interface
    /// </summary>
    public interface IExpression
    {
        /// <summary>
        /// Evaluate the expression string
        /// </summary>
        /// <param name="expression">string</param>
        /// <returns>the result of the evaluation</returns>
        bool Evaluate(string expression);
    }
}
