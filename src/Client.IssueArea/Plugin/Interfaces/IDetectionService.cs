using System.Collections.Generic;
using System.Net;

namespace Plugin.App.Interfaces {
    /// <summary>
    /// Сервис обнаружения доступных зон выдачи в локальной сети
    /// </summary>
    public interface IDetectionService {
        /// <summary>
        /// Метод - Возвращает список действующих платформ на территории клиента
        /// </summary>
        /// <returns>Список IP адресов</returns>
        List<IPAddress> GetPlatformIPList();
    }
}
