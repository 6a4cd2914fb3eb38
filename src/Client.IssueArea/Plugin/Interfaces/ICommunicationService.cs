using Plugin.Client.IssueArea.Models;

using System.Net;

namespace Plugin.App.Interfaces {
    /// <summary>
    /// Сервис взаимодействия с API зон выдачи
    /// </summary>
    public interface ICommunicationService {
        /// <summary>
        /// Метод - Возвращает данные платформы
        /// </summary>
        /// <param name="ip">IP адрес платформы</param>
        /// <param name="logErrors">Записывать ли сбой в лог</param>
        /// <returns>Данные платформы или null, если платформа не ответила</returns>
        PlatformInfo GetPlatformInfo(IPAddress ip, bool logErrors);
    }
}
