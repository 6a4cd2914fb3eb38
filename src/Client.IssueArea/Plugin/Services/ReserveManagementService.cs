using LazyCache;

using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Client.IssueArea.Models;
using Plugin.Sdk.Services;

using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Plugin.App.Services {
    /// <summary>
    /// Сервис управления резервами: данные подключенных к плагину платформ в кэше
    /// </summary>
    public sealed class ReserveManagementService : IReserveManagementService {
        /// <summary>
        /// Поле - Ключ кэша с данными платформ по их IP адресам
        /// </summary>
        public const string PlatformsCacheKey = "IssueAreaPlatforms";

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="communicationService">Сервис взаимодействия с API зон выдачи</param>
        /// <param name="configurationService">Сервис конфигурации</param>
        /// <param name="cache">Кэш</param>
        public ReserveManagementService(ICommunicationService communicationService,
                                        BaseConfigurationService<IssueAreaConfig> configurationService,
                                        IAppCache cache) {
            _communicationService = communicationService;
            _configurationService = configurationService;
            _cache = cache;
        }

        /// <summary>
        /// Поле - Сервис взаимодействия с API зон выдачи
        /// </summary>
        private readonly ICommunicationService _communicationService;

        /// <summary>
        /// Поле - Сервис конфигурации
        /// </summary>
        private readonly BaseConfigurationService<IssueAreaConfig> _configurationService;

        /// <summary>
        /// Поле - Кэш
        /// </summary>
        private readonly IAppCache _cache;

        /// <summary>
        /// Метод - Удаляет данные платформ из кэша
        /// </summary>
        public void ClearReserves() => _cache.Remove(PlatformsCacheKey);

        /// <summary>
        /// Метод - Запрашивает данные подключенных платформ (ручных и, при автопоиске, найденных) и кэширует ответившие
        /// </summary>
        public void RefreshReserves() {
            var config = _configurationService.Get();
            var ips = config.AutoIpsEnabled ? config.ManualIps.Concat(config.AutoIps) : config.ManualIps;
            var platforms = new Dictionary<string, PlatformInfo>();

            foreach (var ip in ips.Distinct()) {
                var info = _communicationService.GetPlatformInfo(IPAddress.Parse(ip), true);
                if (info != null) platforms[ip] = info;
            }

            _cache.Add(PlatformsCacheKey, platforms);
        }
    }
}
