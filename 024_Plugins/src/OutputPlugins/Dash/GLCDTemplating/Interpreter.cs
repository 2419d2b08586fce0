using System;
using System.Collections.Concurrent;
using NCalc;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// Evaluates NCalc formulas; a [name] in a formula is the current value of that plugin manager
    /// property (e.g. [DataCorePlugin.GameData.SpeedKmh] * 2). Parsed formulas are kept for reuse.
    /// </summary>
    public class Interpreter
    {
        readonly ConcurrentDictionary<string, Expression> parsed = new ConcurrentDictionary<string, Expression>();

        public object Evaluate(string formula)
        {
            if (string.IsNullOrWhiteSpace(formula))
                return null;
            var expression = parsed.GetOrAdd(formula, f =>
            {
                var e = new Expression(f, EvaluateOptions.IgnoreCase);
                e.EvaluateParameter += (name, args) => args.Result = PluginManager.Instance?.GetPropertyValue(name);
                return e;
            });
            lock (expression)
            {
                if (expression.HasErrors())
                    throw new ArgumentException(expression.Error);
                return expression.Evaluate();
            }
        }
    }
}
