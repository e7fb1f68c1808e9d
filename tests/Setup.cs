using System.Runtime.CompilerServices;

namespace Aether.Tests;

static class Setup
{
    /// <summary>
    /// Before any test, as the selftest does: the data folder in a fresh temporary folder, holding
    /// the disk snapshot that Disks loads at start - one disk with one partition, each a bare object
    /// as ConvertTo-Json writes a single item.
    /// </summary>
    [ModuleInitializer]
    internal static void DataDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "aether-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("AETHER_DATADIR", dir);
        File.WriteAllText(Path.Combine(dir, "disks-cache.json"),
            """{"Number":2,"Name":"Samsung SSD 980","Serial":"S64","Size":500107862016,"Bus":"NVMe","Style":"GPT","Offline":false,"ReadOnly":false,"System":true,"Health":"Healthy","Parts":{"Letter":"C","Label":"Windows","FS":"NTFS","Size":499000000000,"Offset":1048576,"Free":200000000000,"Type":"Basic"}}""");
    }
}
