/*
 * Keeps one T as indented JSON in the config folder, named after T's class, e.g.
 * IssueAreaConfig.json. Get loads it once, or makes new T() if the file is missing, then returns
 * that cached object; Save replaces it and rewrites the file.
 */
using System.IO;
using Newtonsoft.Json;
using Plugin.Sdk.Interfaces;

namespace Plugin.Sdk.Services
{
  public class BaseConfigurationService<T> where T : class, new()
  {
    private readonly object _lock = new object();
    private readonly string _path;
    private T _current;

    public BaseConfigurationService(IGeneralConstantsService constants)
    {
      _path = Path.Combine(constants.ConfigFolder, typeof(T).Name + ".json");
    }

    public T Get()
    {
      lock (_lock)
        return _current ?? (_current = File.Exists(_path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(_path)) : new T());
    }

    public void Save(T config)
    {
      lock (_lock)
      {
        _current = config;
        File.WriteAllText(_path, JsonConvert.SerializeObject(config, Formatting.Indented));
      }
    }
  }
}
