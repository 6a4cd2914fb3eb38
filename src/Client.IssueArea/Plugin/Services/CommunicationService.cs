using Plugin.App.Interfaces;
using Plugin.Client.IssueArea.Interfaces;
using Plugin.Client.IssueArea.Models;

using Serilog;

using System;
using System.Net;

namespace Plugin.App.Services {
    /// <summary>
    /// Сервис взаимодействия с API зон выдачи
    /// </summary>
    public sealed class CommunicationService : ICommunicationService {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="platformClient">Клиент API платформы</param>
        /// <param name="logger">Сервис логирования</param>
        public CommunicationService(IPlatformClient platformClient, ILogger logger) {
            _platformClient = platformClient;
            _logger = logger;
        }

        /// <summary>
        /// Поле - Клиент API платформы
        /// </summary>
        private readonly IPlatformClient _platformClient;

        /// <summary>
        /// Поле - Сервис логирования
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Метод - Возвращает данные платформы
        /// </summary>
        /// <param name="ip">IP адрес платформы</param>
        /// <param name="logErrors">Записывать ли сбой в лог</param>
        /// <returns>Данные платформы или null, если платформа не ответила</returns>
        public PlatformInfo GetPlatformInfo(IPAddress ip, bool logErrors) {
            try {
                return _platformClient.GetInfo(ip);
            }
            catch (Exception ex) {
                if (logErrors) _logger.Error("Платформа {Ip} не ответила: {ErrorMessage}", ip, ex.Message);
                return null;
            }
        }
    }
}
