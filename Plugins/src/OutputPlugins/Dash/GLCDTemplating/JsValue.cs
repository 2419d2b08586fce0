namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// A value read from a JsEngine; InvokeToObject calls it (it is a function) and gives the result,
    /// or runs its replacement when it has one.
    /// </summary>
    public abstract class JsValue
    {
        public abstract bool HasReplacement();
        public abstract object InvokeToObject(PluginManager manager);
    }
}
