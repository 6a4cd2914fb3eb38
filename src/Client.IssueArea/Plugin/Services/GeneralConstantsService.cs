using Plugin.Sdk.Interfaces;

using System.IO;

namespace Plugin.App.Services {
    /// <summary>
    /// Общие константы плагина
    /// </summary>
    public sealed class GeneralConstantsService : IGeneralConstantsService {
        /// <summary>
        /// Свойство - Название плагина
        /// </summary>
        public string PluginName => "Зона выдачи";

        /// <summary>
        /// Свойство - Папка конфигурации (папка сборки плагина)
        /// </summary>
        public string ConfigFolder => Path.GetDirectoryName(typeof(GeneralConstantsService).Assembly.Location);
    }
}
