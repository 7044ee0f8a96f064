// Stand-in for Volo.Abp.Json (not served here): hands on to System.Text.Json.
using System.Text.Json;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Json;

/// <summary>
/// Serializer over System.Text.Json with web defaults: camelCase names and case-insensitive
/// reading.
/// </summary>
public class AbpJsonModule : AbpModule
{
}

public interface IJsonSerializer
{
    string Serialize(object? obj);

    T Deserialize<T>(string jsonString);
}

public class AbpSystemTextJsonSerializer : IJsonSerializer, ITransientDependency
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public string Serialize(object? obj) => JsonSerializer.Serialize(obj, Options);

    public T Deserialize<T>(string jsonString) => JsonSerializer.Deserialize<T>(jsonString, Options)!;
}
