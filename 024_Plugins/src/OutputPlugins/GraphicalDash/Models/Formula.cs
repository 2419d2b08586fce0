using System.ComponentModel;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// A formula's text and the interpreter that evaluates it; a string converts to a formula.
    /// </summary>
    public class Formula : INotifyPropertyChanged
    {
        string expression;

        public string Expression { get => expression; set { expression = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Expression))); } }

        public Interpreter Interpreter { get; set; } = new Interpreter();

        public static implicit operator Formula(string expression) => new Formula { Expression = expression };

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
