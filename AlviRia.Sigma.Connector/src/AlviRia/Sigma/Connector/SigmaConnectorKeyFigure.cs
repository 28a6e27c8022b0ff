using System;
using Sigma;

namespace AlviRia.Sigma.Connector
{
    ///<summary>
    ///A key figure expression that can be evaluated for a project.
    ///</summary>
    public class SigmaConnectorKeyfigure
    {
        /// <summary>
        /// The name of the Key Figure. (Optional)
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The expression that should be calculated.
        /// </summary>
        public string Expression { get; set; }

        /// <summary>
        /// Evaluates the keyfigure for the <c>Project</c>.
        /// </summary>
        /// <param name="Project">The project to evaluate the key figure for.</param>
        /// <param name="onlySelected">If true, only the selected item in the <c>Project</c> will be evaluated. 
        /// Otherwise, the whole project will be evaluated.</param>
        /// <returns>The result of Evaluate the key figure in double.</returns>
        /// <exception cref="ArgumentException">If the key figure cannot be evaluated, an ArgumentException with a description is thrown.</exception>
        public double Evaluate(ISigmaProject Project, Boolean onlySelected)
        {
            double result = 0;
            // A null project is not an error: evaluation is skipped and 0 is returned.
            if (Project != null)
            {
                string message;
                if (onlySelected)
                {
                    // Evaluates against whatever item is selected at call time, not the project
                    // root.
                    result = Project.KeyFigures.Evaluate(Project.SelectedItem, Expression, out message);
                }
                else
                {
                    result = Project.KeyFigures.Evaluate(Project.RootItem, Expression, out message);
                }
                // Any non-null message, even an empty one, is treated as a failure and the numeric
                // result is discarded. The expression is passed as the exception's parameter name.
                if (message != null)
                {
                    throw new ArgumentException(String.Format("Sigma: {0}", message), Expression);
                }
            }
            return result;
        }
    }
}
