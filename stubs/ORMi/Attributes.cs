// Stand-in for WMI (ORMi) on machines without it: the attributes and base class the project's WMI types use.
namespace ORMi;

[AttributeUsage(AttributeTargets.Class)]
public class WMIClassAttribute(string name) : Attribute
{
    public string Name { get; } = name;
    public string Namespace { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public class WMIPropertyAttribute(string name) : Attribute
{
    public string Name { get; } = name;
    public bool SearchKey { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public class WMIIgnoreOnUpdateAttribute : Attribute;

public class WMIInstance;
