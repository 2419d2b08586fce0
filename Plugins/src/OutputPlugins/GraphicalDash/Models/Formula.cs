using System.ComponentModel;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// A formula's text, whether it is JavaScript (else NCalc), and the interpreter that evaluates it;
    /// a string converts to a formula.
    /// </summary>
    public class Formula : INotifyPropertyChanged
    {
        string expression;

        public string Expression { get => expression; set { expression = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Expression))); } }

        public bool JavaScript { get; set; }

        public Interpreter Interpreter { get; set; } = new Interpreter();

        public static implicit operator Formula(string expression) => new Formula { Expression = expression };

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
