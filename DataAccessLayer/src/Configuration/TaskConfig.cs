/*
 * Defines a server's scheduled tasks, each pairing a timing with a job, and the converters that
 * read their abstract Timing and Job back from JSON. The attribute on TaskTiming and ScheduledJob
 * routes reading through KindByFieldConverter, which picks the concrete class by the presence of a
 * telling field. Writing falls back to ordinary serialization, which emits the concrete class's
 * own properties and so keeps that field in the output.
 */
using DataAccessLayer.Configuration.Task.Job;
using DataAccessLayer.Configuration.Task.Timing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataAccessLayer.Configuration.Task
{
    public class TaskConfig
    {
        public List<ScheduledTaskConfig> ScheduledTasks { get; set; } = new();
    }

    public class ScheduledTaskConfig
    {
        public Guid Guid { get; set; }
        public bool Enabled { get; set; }
        public TaskPlayerRequirement PlayerRequirement { get; set; }
        public string Name { get; set; }
        public TaskTiming Timing { get; set; }
        public ScheduledJob Job { get; set; }
    }

    public enum TaskPlayerRequirement
    {
        AlwaysRun,
        RunOnlyWhenPlayersAreOnline,
        RunOnlyWhenNoPlayersAreOnline
    }

    /// <summary>
    /// Reads an abstract timing or job as the concrete kind whose field the JSON object has, so the
    /// kind survives a save and load without .NET type names; an object with none of the fields
    /// reads as null.
    /// </summary>
    public abstract class KindByFieldConverter : JsonConverter
    {
        /// <summary>
        /// Order matters: the first entry whose field the object has wins, so an object with both
        /// TimeSpan and Interval reads as FixedTimeTiming.
        /// </summary>
        protected abstract (string Field, Type Kind)[] Kinds { get; }

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var json = JObject.Load(reader);
            // Field names compare ignoring case; when nothing matches, FirstOrDefault returns a
            // default tuple whose Kind is null. Example: {"Repeat":false,"Interval":60} matches
            // Interval and becomes an IntervalTiming.
            var kind = Kinds.FirstOrDefault(k => json.Properties().Any(p => string.Equals(p.Name, k.Field, StringComparison.OrdinalIgnoreCase))).Kind;
            if (kind == null)
                return null;

            var value = Activator.CreateInstance(kind);
            // Populate fills the new instance from the whole object, so shared fields such as
            // Repeat are read too.
            serializer.Populate(json.CreateReader(), value);
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not reached while CanWrite is false.
            throw new NotSupportedException();
        }
    }
}

namespace DataAccessLayer.Configuration.Task.Timing
{
    [JsonConverter(typeof(TaskTimingConverter))]
    public abstract class TaskTiming
    {
        /// <summary>
        /// True unless the JSON says otherwise, since the converter creates the instance before
        /// populating it.
        /// </summary>
        public bool Repeat { get; set; } = true;
    }

    /// <summary>
    /// Once a day at the time of day in TimeSpan.
    /// </summary>
    public class FixedTimeTiming : TaskTiming
    {
        public TimeSpan TimeSpan { get; set; }
    }

    /// <summary>
    /// Every Interval seconds.
    /// </summary>
    public class IntervalTiming : TaskTiming
    {
        public int Interval { get; set; }
    }

    public class TaskTimingConverter : KindByFieldConverter
    {
        protected override (string, Type)[] Kinds { get; } =
            { ("TimeSpan", typeof(FixedTimeTiming)), ("Interval", typeof(IntervalTiming)) };
    }
}

namespace DataAccessLayer.Configuration.Task.Job
{
    [JsonConverter(typeof(ScheduledJobConverter))]
    public abstract class ScheduledJob
    {
    }

    public class BackupJob : ScheduledJob
    {
        public Guid BackupIdentifier { get; set; }
    }

    public class CommandJob : ScheduledJob
    {
        public IEnumerable<string> Commands { get; set; } = new List<string>();
    }

    public class ServerActionJob : ScheduledJob
    {
        public ServerAction Action { get; set; }
    }

    public class ScheduledJobConverter : KindByFieldConverter
    {
        /// <summary>
        /// A job object with BackupIdentifier reads as BackupJob, one with Commands as CommandJob,
        /// and one with Action as ServerActionJob, tried in that order.
        /// </summary>
        protected override (string, Type)[] Kinds { get; } =
            { ("BackupIdentifier", typeof(BackupJob)), ("Commands", typeof(CommandJob)), ("Action", typeof(ServerActionJob)) };
    }
}
