// Stand-in for WMI (ORMi) on machines without it: maps objects to instances in the System.Management CimRepository.
using System.Management;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ORMi;

public class WMIHelper(string namespacePath)
{
    /// <summary>
    /// Unlike ORMi, which sends a WQL query to WMI, this reads the instances stored in the class's
    /// repository file, and a class that is not stored gives an empty list.
    /// </summary>
    public IEnumerable<T> Query<T>()
    {
        lock (CimRepository.Lock)
        {
            JsonObject cls = CimRepository.ReadClass(namespacePath, ClassName(typeof(T)));
            List<T> result = [];
            foreach (JsonNode instance in cls?["Instances"] as JsonArray ?? [])
            {
                T item = Activator.CreateInstance<T>();
                foreach ((PropertyInfo property, string name) in Mapped(typeof(T)))
                    if (instance[name] is JsonNode value)
                        property.SetValue(item, value.Deserialize(property.PropertyType));
                result.Add(item);
            }
            return result;
        }
    }

    public T QueryFirstOrDefault<T>() => Query<T>().FirstOrDefault();

    public void AddInstance(object obj) => Change(obj, (instances, index, item) =>
    {
        if (index < 0)
            instances.Add(item);
        else
            instances[index] = item;
    });

    public void UpdateInstance(object obj) => Change(obj, (instances, index, item) =>
    {
        if (index < 0)
            return;
        foreach ((PropertyInfo property, string name) in Mapped(obj.GetType()))
            if (property.IsDefined(typeof(WMIIgnoreOnUpdateAttribute)))
                item[name] = instances[index][name]?.DeepClone();
        instances[index] = item;
    });

    public void RemoveInstance(object obj) => Change(obj, (instances, index, item) =>
    {
        if (index >= 0)
            instances.RemoveAt(index);
    });

    // Reads the class file, finds the stored instance with obj's key (the first one for a class without keys), and writes the change.
    private void Change(object obj, Action<JsonArray, int, JsonObject> change)
    {
        lock (CimRepository.Lock)
        {
            string className = ClassName(obj.GetType());
            JsonObject cls = CimRepository.ReadClass(namespacePath, className) ?? throw new ManagementException("Not found");
            if (cls["Instances"] is not JsonArray instances)
                cls["Instances"] = instances = [];
            JsonObject item = [];
            List<string> keys = [];
            foreach ((PropertyInfo property, string name) in Mapped(obj.GetType()))
            {
                item[name] = JsonSerializer.SerializeToNode(property.GetValue(obj), property.PropertyType);
                if (property.GetCustomAttribute<WMIPropertyAttribute>()?.SearchKey == true)
                    keys.Add(name);
            }
            int index = instances.ToList().FindIndex(stored => keys.All(key => JsonNode.DeepEquals(stored[key], item[key])));
            change(instances, index, item);
            CimRepository.WriteClass(namespacePath, className, cls);
        }
    }

    private static string ClassName(Type type) => type.GetCustomAttribute<WMIClassAttribute>().Name;

    private static IEnumerable<(PropertyInfo Property, string Name)> Mapped(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.SetMethod?.IsPublic == true)
            .Select(p => (p, p.GetCustomAttribute<WMIPropertyAttribute>()?.Name ?? p.Name));
}
