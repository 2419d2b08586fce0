using GameReaderCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SimHub.Plugins.DataPlugins.DataCore
{
    /// <summary>
    /// Publishes the game data as properties: GameData's own values as "DataCorePlugin.X", the
    /// current snapshot as "DataCorePlugin.GameData.X" and the reader's raw sample as
    /// "DataCorePlugin.GameRawData.X" (from the first frame on), plus DataUpdateFps. It raises the
    /// game's events as its own, and the window gives it the ToggleRecord action.
    /// Exposure rules: DoNotExpose members are left out, Hidden ones (and all below them) are
    /// hidden, ExposeName renames, each ExposeAlias adds a name (a full name when IsFqdn),
    /// Computed members are Computed, and NotAvailable on a member or on the reader's GD_ method
    /// of a snapshot value makes it NotSupportedInGame. An IExposable value publishes the values
    /// it lists instead of its members.
    /// </summary>
    [PluginName("Data core")]
    [PluginDescription("Publishes the game data as properties")]
    public class DataCorePlugin : IDataPlugin
    {
        const string Prefix = "DataCorePlugin.";
        const int MaxDepth = 4;

        static readonly string[] Events = { "GameStarted", "GameStopped", "NewLap", "SessionRestart", "CarChanged", "TrackChanged", "LowFuelAlert" };

        readonly Queue<DateTime> updates = new Queue<DateTime>();
        PluginManager manager;
        Type gameType;
        bool rawExposed;
        // The snapshot the last data update delivered: the game's NewData is replaced before the
        // reader fills it, so properties read from another thread would see it half filled.
        StatusDataBase published;

        /// <summary>
        /// The number of data updates in the last second.
        /// </summary>
        public double DataUpdateFps
        {
            get
            {
                lock (updates)
                {
                    while (updates.Count > 0 && (DateTime.Now - updates.Peek()).TotalSeconds > 1)
                        updates.Dequeue();
                    return updates.Count;
                }
            }
        }

        public void Init(PluginManager pluginManager)
        {
            manager = pluginManager;
            var game = pluginManager.GameManager;
            gameType = game.GetType();
            pluginManager.AddProperty(Prefix + "DataUpdateFps", () => DataUpdateFps);
            Expose(Prefix, typeof(GameData), () => game.GameData, false, MaxDepth, null);
            Expose(Prefix + "GameData.", typeof(StatusDataBase), () => published, false, 0, null);

            foreach (var name in Events)
                pluginManager.AddEvent<DataCorePlugin>(name);
            // The game's own actions (e.g. a session restart) become actions of the program.
            if (game is IGameActionsProvider provider)
                foreach (var gameAction in provider.GetGameActions())
                    pluginManager.AddAction<DataCorePlugin>(gameAction.Key, (pm, name) => gameAction.Value());
            game.GameStateChanged += (running, m) => Raise(running ? "GameStarted" : "GameStopped");
            game.NewLap += (lap, test, m) => Raise("NewLap");
            game.SessionRestart += m => Raise("SessionRestart");
            game.CarChanged += (car, m) => Raise("CarChanged");
            game.TrackChanged += (track, m) => Raise("TrackChanged");
            game.LowFuelLapsAlert += (laps, m) => Raise("LowFuelAlert");
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            lock (updates)
                updates.Enqueue(DateTime.Now);
            published = data.NewData;
            var raw = published?.GetRawDataObject();
            if (!rawExposed && raw != null)
            {
                rawExposed = true;
                Expose(Prefix + "GameRawData.", raw.GetType(), () => published?.GetRawDataObject(), false, 0, raw);
            }
        }

        public void End(PluginManager pluginManager) => manager = null;

        void Raise(string name) => manager?.TriggerEvent<DataCorePlugin>(name);

        /// <summary>
        /// Publishes the members of type read from source; sample is a current value, needed to
        /// list an IExposable's values.
        /// </summary>
        void Expose(string prefix, Type type, Func<object> source, bool hidden, int depth, object sample)
        {
            if (typeof(IExposable).IsAssignableFrom(type))
            {
                foreach (var exposed in (sample as IExposable)?.GetValues() ?? Enumerable.Empty<ExposableObject>())
                {
                    var name = exposed.Name;
                    if (!manager.GeneratedProperties.ContainsKey(prefix + name))
                        manager.AddProperty(prefix + name, () => source() is IExposable e ? e.GetValues().FirstOrDefault(i => i.Name == name)?.ValueAccessor(e) : null, hidden);
                }
                return;
            }

            foreach (var member in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Cast<MemberInfo>()
                         .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance)))
            {
                if (member.IsDefined(typeof(DoNotExposeAttribute), true))
                    continue;
                var memberType = (member as PropertyInfo)?.PropertyType ?? ((FieldInfo)member).FieldType;
                Func<object> value = () => source() is object o ? GetValue(member, o) : null;
                var memberHidden = hidden || member.IsDefined(typeof(HiddenAttribute), true);
                var name = prefix + (member.GetCustomAttribute<ExposeNameAttribute>(true)?.Name ?? member.Name);
                if (!typeof(IExposable).IsAssignableFrom(memberType) && IsValue(memberType))
                {
                    var status = GetSupportStatus(member);
                    manager.AddProperty(name, value, memberHidden, status);
                    foreach (var alias in member.GetCustomAttributes<ExposeAliasAttribute>(true))
                        manager.AddProperty(alias.IsFqdn ? alias.Alias : prefix + alias.Alias, value, memberHidden, status);
                }
                else if (depth < MaxDepth)
                {
                    Expose(name + ".", memberType, value, memberHidden, depth + 1, sample == null ? null : GetValue(member, sample));
                }
            }
        }

        SupportStatus GetSupportStatus(MemberInfo member)
        {
            if (member.IsDefined(typeof(ComputedAttribute), true))
                return SupportStatus.Computed;
            // The reader's own GD_ method counts: an override of a NotAvailable channel supplies it.
            var channel = typeof(StatusDataBase).IsAssignableFrom(member.DeclaringType)
                ? gameType.GetMethod("GD_" + member.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                : null;
            return member.IsDefined(typeof(NotAvailableAttribute), true) || channel?.IsDefined(typeof(NotAvailableAttribute), false) == true
                ? SupportStatus.NotSupportedInGame
                : SupportStatus.Supported;
        }

        static object GetValue(MemberInfo member, object source) => member is PropertyInfo p ? p.GetValue(source) : ((FieldInfo)member).GetValue(source);

        /// <summary>
        /// Values are published as they are; other types are walked member by member.
        /// </summary>
        static bool IsValue(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan)
                   || type == typeof(Guid) || type == typeof(object) || typeof(IEnumerable).IsAssignableFrom(type);
        }
    }
}
