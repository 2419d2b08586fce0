using System;
using System.Collections.Concurrent;
using NCalc;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// Evaluates NCalc formulas; a [name] in a formula is the current value of that plugin manager
    /// property (e.g. [DataCorePlugin.GameData.SpeedKmh] * 2). A JavaScript formula is the body of a
    /// function run in the JsEngine the program hands over at start, where prop(name) gives a property's
    /// value (e.g. return prop('DataCorePlugin.GameData.SpeedKmh') * 2;). Parsed formulas are kept for reuse.
    /// </summary>
    public class Interpreter
    {
        public static JsEngine JsEngine { get; set; }

        readonly ConcurrentDictionary<string, Expression> parsed = new ConcurrentDictionary<string, Expression>();
        readonly ConcurrentDictionary<string, JsValue> functions = new ConcurrentDictionary<string, JsValue>();

        public object Evaluate(string formula, bool javaScript = false)
        {
            if (string.IsNullOrWhiteSpace(formula))
                return null;
            if (javaScript)
                return EvaluateJavaScript(formula);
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

        object EvaluateJavaScript(string formula)
        {
            lock (JsEngine)
            {
                try
                {
                    var function = functions.GetOrAdd(formula, f =>
                    {
                        JsEngine.SetValue("prop", new Func<string, object>(name => PluginManager.Instance?.GetPropertyValue(name)));
                        JsEngine.ExecuteMainFunction(f);
                        return JsEngine.GetValue("evalmethod");
                    });
                    return function.InvokeToObject(PluginManager.Instance);
                }
                catch (Exception e)
                {
                    throw new ArgumentException(e.Message, e);
                }
            }
        }
    }
}
