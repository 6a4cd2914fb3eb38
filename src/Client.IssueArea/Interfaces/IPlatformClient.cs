using Plugin.Client.IssueArea.Models;

using System.Net;

namespace Plugin.Client.IssueArea.Interfaces {
    /// <summary>
    /// Клиент API платформы зоны выдачи
    /// </summary>
    public interface IPlatformClient {
        /// <summary>
        /// Метод - Запрашивает данные платформы
        /// </summary>
        /// <param name="ip">IP адрес платформы</param>
        PlatformInfo GetInfo(IPAddress ip);
    }
}
