// Stand-in for WMI (System.Management) on machines without it: the classes the project calls, over CimRepository.
using System.Text.Json.Nodes;

namespace System.Management;

public enum CimType { SInt32 = 3, Real64 = 5, String = 8, Boolean = 11, SInt64 = 20 }

public class ObjectGetOptions;

public class ManagementPath(string path)
{
    public string Path { get; } = path;
}

public class ManagementException(string message) : Exception(message);

public class ManagementScope(string path)
{
    internal string Path { get; } = path;

    /// <summary>
    /// Only checks that the namespace folder exists, where System.Management connects to the WMI
    /// service.
    /// </summary>
    public void Connect()
    {
        if (!Directory.Exists(CimRepository.NamespaceFolder(Path)))
            throw new ManagementException("Invalid namespace");
    }
}

public class ManagementBaseObject
{
    private readonly Dictionary<string, object> values = [];

    /// <summary>
    /// An unknown name gives null on get and is added on set, unlike System.Management, which
    /// throws ManagementException.
    /// </summary>
    public object this[string propertyName]
    {
        get => values.GetValueOrDefault(propertyName);
        set => values[propertyName] = value;
    }
}

public class ManagementObject : ManagementBaseObject
{
    internal string NamespacePath { get; }

    internal ManagementObject(string namespacePath, string className)
    {
        NamespacePath = namespacePath;
        this["__CLASS"] = className;
    }

    // The only instances the project creates are __Namespace ones: putting one creates the namespace folder.
    public virtual void Put() =>
        Directory.CreateDirectory(Path.Combine(CimRepository.NamespaceFolder(NamespacePath), (string)this["Name"]));
}

public class ManagementClass : ManagementObject
{
    public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        : base(scope.Path, path.Path) { }

    public ManagementClass(string namespacePath, string className, ObjectGetOptions options)
        : base(namespacePath, className) { }

    public PropertyDataCollection Properties { get; } = new();

    /// <summary>
    /// The instance carries only __CLASS, without the class's properties.
    /// </summary>
    public ManagementObject CreateInstance() => new(NamespacePath, (string)this["__CLASS"]);

    public override void Put()
    {
        lock (CimRepository.Lock)
        {
            string className = (string)this["__CLASS"];
            JsonObject properties = [];
            foreach (PropertyData property in Properties.Items)
                properties[property.Name] = new JsonObject
                {
                    ["Type"] = property.Type.ToString(),
                    ["Key"] = property.Qualifiers.Values.GetValueOrDefault("key") is true,
                };
            JsonNode instances = CimRepository.ReadClass(NamespacePath, className)?["Instances"]?.DeepClone();
            CimRepository.WriteClass(NamespacePath, className,
                new JsonObject { ["Properties"] = properties, ["Instances"] = instances ?? new JsonArray() });
        }
    }

    public void Delete()
    {
        lock (CimRepository.Lock)
        {
            if (!CimRepository.DeleteClass(NamespacePath, (string)this["__CLASS"]))
                throw new ManagementException("Not found");
        }
    }
}

public class PropertyDataCollection
{
    internal List<PropertyData> Items { get; } = [];

    public PropertyData this[string propertyName] => Items.First(p => p.Name == propertyName);

    /// <summary>
    /// isArray is ignored here, so no property is stored as an array.
    /// </summary>
    public void Add(string propertyName, CimType propertyType, bool isArray) => Items.Add(new(propertyName, propertyType));
}

public class PropertyData
{
    internal PropertyData(string name, CimType type) => (Name, Type) = (name, type);

    internal string Name { get; }
    internal CimType Type { get; }
    public QualifierDataCollection Qualifiers { get; } = new();
}

public class QualifierDataCollection
{
    internal Dictionary<string, object> Values { get; } = [];

    public void Add(string qualifierName, object qualifierValue) => Values[qualifierName] = qualifierValue;
}
