/*
 * Runs as a worker every minute. While automatic search is enabled in the configuration, it reruns
 * platform detection and puts the platforms found into the configuration's AutoIps. The stored
 * addresses and the detected ones are sorted by their string form and compared, so the log can
 * report which platforms disappeared and which appeared.
 */
using Awesome.Worker.Base;

using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;

using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Plugin.App.Workers {
    /// <summary>
    /// Рабочий, отвечающий за автоматическое обнаружение действующих платформ в локальной сети.
    /// </summary>
    [Precreation]
    public class PlatformDetectionWorker : BaseWorker {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="logger">Сервис логирования</param>
        /// <param name="detectionService">Сервис обнаружения действующих платформ</param>
        /// <param name="configurationService">Сервис конфигурации</param>
        public PlatformDetectionWorker(ILogger logger,
                                       IDetectionService detectionService,
                                       BaseConfigurationService<IssueAreaConfig> configurationService)
            : base(nameof(PlatformDetectionWorker), TimeSpan.FromMinutes(1), false, logger) {
            _logger = logger;
            _detectionService = detectionService;
            _configurationService = configurationService;

            // The worker is started from its own constructor, so the one-minute schedule begins as
            // soon as an instance is created.
            Start();
        }

        /// <summary>
        /// Поле - Сервис обнаружения действующих платформ
        /// </summary>
        private readonly IDetectionService _detectionService;

        /// <summary>
        /// Поле - Сервис логирования
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Поле - Сервис конфигурации
        /// </summary>
        private readonly BaseConfigurationService<IssueAreaConfig> _configurationService;

        /// <summary>
        /// Метод - Действия, выполняющиеся при каждом запуске рабочего
        /// </summary>
        public override void Elapsed() {
            IssueAreaConfig currentConfig;
            List<IPAddress> prevAutoParsedIps;
            List<IPAddress> actualAutoIps;

            currentConfig = _configurationService.Get();

            // With automatic search off, no scan runs and nothing is saved.
            if (currentConfig.AutoIpsEnabled is false) return;

            prevAutoParsedIps = currentConfig.GetParsedIps().OrderBy(ip => ip.ToString()).ToList();
            actualAutoIps = _detectionService.GetPlatformIPList().OrderBy(ip => ip.ToString()).ToList();

            // GetPlatformIPList also returns an empty list when the scan fails, so a failed scan
            // clears AutoIps just as a network with no platforms does.
            if(actualAutoIps.Any() is false) {
                _logger.Warning("При проверке было обнаружено 0 доступных платформ");
                currentConfig.AutoIps = new List<string>();
            } else if (prevAutoParsedIps.SequenceEqual(actualAutoIps) is false) {
                _logger.Information("При проверке было обнаружено {PlatformsCount} доступных платформ", actualAutoIps.Count());

                var lostIps = prevAutoParsedIps.Except(actualAutoIps).ToList();
                var gotIps = actualAutoIps.Except(prevAutoParsedIps).ToList();

                if (lostIps != null && lostIps.Any()) _logger.Warning("Не удалось найти в сети платформы: {Difference}", lostIps);
                if (gotIps != null && gotIps.Any()) _logger.Warning("В сети удалось найти новые платформы: {Difference}", gotIps);

                currentConfig.AutoIps = actualAutoIps.Select(ip => ip.ToString()).ToList();
            } else {
                _logger.Information("При проверке было обнаружено {PlatformsCount} доступных платформ", actualAutoIps.Count());
            }

            // The configuration is read again, and it is saved only if this second read still has
            // automatic search enabled. The object saved is the one returned by this second Get.
            currentConfig = _configurationService.Get();
            if (currentConfig.AutoIpsEnabled) _configurationService.Save(currentConfig);
        }
    }
}
