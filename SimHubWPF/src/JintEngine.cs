/*
 * Adapts the Jint JavaScript interpreter to the JsEngine abstraction. ExecuteMainFunction wraps
 * script text in a function named evalmethod, and GetValue returns that or any other global as a
 * JintJsValue. For example, ExecuteMainFunction("return 1+2;") followed by
 * GetValue("evalmethod").InvokeToObject(manager) runs the function and yields 3. A JintJsValue
 * carrying a replacement delegate calls it with the plugin manager instead of running the script.
 */
using System;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using Jint;
using SimHub.Plugins;

namespace SimHubWPF
{
	public class JintEngine : JsEngine
	{
		private Engine Engine = new Engine();
		System.Func<SimHub.Plugins.PluginManager, object> replacement;

		public override void Execute(string v)
		{
			Engine.Execute(v);			
		}

		public override void ExecuteMainFunction(string v)
		{
			// The newline breaks keep a trailing line comment in the script from swallowing the
			// closing brace.
			Engine.Execute("function evalmethod(){\r\n" + v + "\r\n}");
		}

		public override JsValue GetValue(string v)
		{
			return new JintJsValue(replacement, Engine.GetValue(v));
		}

		public override void SetValue(string v, object obj)
		{
			Engine.SetValue(v, obj);
		}
	}

	public class JintJsValue : JsValue
	{
		private Func<PluginManager, object> Replacement;
		private Jint.Native.JsValue jsValue;

		public JintJsValue(Jint.Native.JsValue value)
		{
			jsValue = value;
		}

		public JintJsValue(Func<PluginManager, object> replacement, Jint.Native.JsValue jsValue)
		{
			Replacement = replacement;
			this.jsValue = jsValue;
		}

		public override bool HasReplacement()
		{
			return Replacement != null;
		}

		/// <summary>
		/// A replacement delegate takes precedence; otherwise the stored value is called as a
		/// function with no arguments and its result converted to a CLR object.
		/// </summary>
		public override object InvokeToObject(PluginManager manager)
		{
			if (Replacement != null)
			{
				return Replacement(manager);
			}
			else
			{
				return jsValue.Invoke().ToObject();
			}
		}
	}
}
