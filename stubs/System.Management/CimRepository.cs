// Stand-in for WMI (System.Management) on machines without it: the CIM repository kept in files under $STUB_MACHINE/wmi.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace System.Management;

public static class CimRepository
{
    // Callers hold this lock around each read, change and write of a class file.
    public static readonly object Lock = new();

    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    public static string NamespaceFolder(string namespacePath) =>
        Path.Combine([Environment.GetEnvironmentVariable("STUB_MACHINE") ?? "", "wmi",
            .. namespacePath.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries)]);

    private static string ClassFile(string namespacePath, string className) =>
        Path.Combine(NamespaceFolder(namespacePath), className + ".json");

    public static JsonObject ReadClass(string namespacePath, string className)
    {
        string file = ClassFile(namespacePath, className);
        return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : null;
    }

    public static void WriteClass(string namespacePath, string className, JsonObject content)
    {
        if (!Directory.Exists(NamespaceFolder(namespacePath)))
            throw new ManagementException("Invalid namespace");
        string file = ClassFile(namespacePath, className);
        string temporary = $"{file}.{Environment.ProcessId}.tmp";
        File.WriteAllText(temporary, content.ToJsonString(Indented));
        File.Move(temporary, file, true);
    }

    public static bool DeleteClass(string namespacePath, string className)
    {
        string file = ClassFile(namespacePath, className);
        if (!File.Exists(file))
            return false;
        File.Delete(file);
        return true;
    }
}
