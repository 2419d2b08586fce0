namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// A JavaScript engine for dashboard formulas: Execute runs a script, ExecuteMainFunction makes
    /// the function body given the engine's evalmethod, GetValue/SetValue read and write globals.
    /// </summary>
    public abstract class JsEngine
    {
        public abstract void Execute(string script);
        public abstract void ExecuteMainFunction(string functionBody);
        public abstract JsValue GetValue(string name);
        public abstract void SetValue(string name, object value);
    }
}
