using Newtonsoft.Json;

namespace Attain.Core.Contract.Configuration ;

/// <summary>
/// Represents a Threshold Method.
/// </summary>
public class ThresholdMethod
{
    /// <summary>
    /// Gets or sets the component name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name { get; set; }

    /// <summary>
    /// A value indicating whether the threshold should be silent, i.e. not issue a warning when the threshold is exceeded.
    /// </summary>
    public bool Mute { get; set; }

    /// <summary>
    /// Value, in milliseconds, when the threshold is exceeded.
    /// </summary>
    public int Threshold { get; set; }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        if (!Mute)
            return $"'{Name}' {TimeSpan.FromMilliseconds(Threshold)}";

        return $"'{Name}' muted";
    }
}

/// <summary>
/// Represents a Threshold Component.
/// </summary>
public class ThresholdComponent
{
    /// <summary>
    /// Gets or sets the component name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name { get; set; }

    /// <summary>
    /// Gets a value indicating whether all components use the default specification mute flag..
    /// </summary>
    /// <value>
    ///   <c>true</c> if mute; otherwise, <c>false</c>.
    /// </value>
    [JsonIgnore]
    public bool Mute => DefaultMethod?.Mute ?? false;

    /// <summary>
    /// Gets the default millisecond threshold of this component.
    /// </summary>
    /// <value>
    /// The threshold, in milliseconds.
    /// </value>
    [JsonIgnore]
    public int Threshold => DefaultMethod?.Threshold ?? ThresholdStore.DefaultThreshold;
        
    /// <summary>
    /// If applicable, gets or sets the default method.
    /// </summary>
    /// <value>
    /// The default method.
    /// </value>
    public ThresholdMethod DefaultMethod { get; set; }

    /// <summary>
    /// Gets or sets the methods for this component.
    /// </summary>
    /// <value>
    /// The methods.
    /// </value>
    public ThresholdMethod[] Methods { get; set; } = Array.Empty<ThresholdMethod>();

    /// <summary>
    /// Gets the <see cref="ThresholdMethod"/> with the specified method name.
    /// </summary>
    public ThresholdMethod this[string name]
    {
        get
        {
            var spec = Methods?.Length > 0 ? Methods.FirstOrDefault(c => c.Name?.ToLower() == name.ToLower()) : null;
            if (spec is null)
                spec = DefaultMethod;
            return spec;
        }
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        if (!Mute)
            return $"'{Name}' {TimeSpan.FromMilliseconds(Threshold)}";

        return $"'{Name}' muted";
    }
}

/// <summary>
/// Allows for the definition of Muting Policies and Duration Thresholds to support AOP Trace Logging.
/// </summary>
public class ThresholdStore
{
    /// <summary>
    /// The default Threshold
    /// </summary>
    public const int DefaultThreshold = 3000;

    /// <summary>
    /// Gets or sets the components.
    /// </summary>
    /// <value>
    /// The components.
    /// </value>
    public ThresholdComponent[] Components { get; set; } = Array.Empty<ThresholdComponent>();

    /// <summary>
    /// Gets the <see cref="ThresholdComponent"/> with the specified component name.
    /// </summary>
    public ThresholdComponent this[string name]
    {
        get
        {
            var spec = Components?.Length > 0 ? Components.FirstOrDefault(c => c.Name?.ToLower() == name.ToLower()) : null;
            if (spec is null) 
                spec = Default;
            return spec;
        }
    }

    /// <summary>
    /// Gets or sets the default specification.
    /// </summary>
    /// <value>
    /// The default.
    /// </value>
    public ThresholdComponent Default { get; set; }

    /// <summary>
    /// Performs an implicit conversion from <see cref="ThresholdStore"/> to <see cref="System.String" />.
    /// </summary>
    public static implicit operator string(ThresholdStore store) => JsonConvert.SerializeObject(store);

    /// <summary>
    /// Performs an implicit conversion from <see cref="System.String"/> to <see cref="ThresholdStore" />.
    /// </summary>
    public static implicit operator ThresholdStore(string? data)
    {
        var store = JsonConvert.DeserializeObject<ThresholdStore>(data ?? "");
        if (store?.Default is null)
            throw new NullReferenceException("The default Threshold Configuration cannot be null.");

        if (store.Default.DefaultMethod is null)
            throw new NullReferenceException("The default Threshold Method Configuration cannot be null.");

        return store;
    }

    public static ThresholdStore Defaults => new ()
    {
        Default = new ()
        { 
            Name = "*",
            DefaultMethod = new ThresholdMethod
            {
                Name = "*",
                Mute = false,
                Threshold = DefaultThreshold
            }
        },
        Components = new []{
            new ThresholdComponent
            {
                Name = "Async",
                DefaultMethod = new ThresholdMethod()
                {
                    Name = "*",
                    Mute = true,
                }
            },
            new ThresholdComponent
            {
                Name = "dbo",
                DefaultMethod = new ThresholdMethod()
                {
                    Name = "*",
                    Mute = true,
                }
            },
            new ThresholdComponent
            {
                Name = "Etl",
                DefaultMethod = new ThresholdMethod()
                {
                    Name = "*",
                    Mute = true,
                },
                Methods = new[]{
                    new ThresholdMethod
                    {
                        Name = "LogErrors",
                        Mute = false,
                        Threshold = 30 * 1000
                    }
                }
            },
        }
    };
}
